// The server stand-ins, one program: `update` serves the update server's files (firmware and AID manifests,
// packages, installers), `support` receives the support e-mail upload. Both listen on loopback only.
//   update [--port 8701] [--folder DIR] [--rate BYTES_PER_SECOND]   DIR: the UpdateFiles folder beside the program
//   support [--port 8702] [--folder DIR]                            DIR: a new folder under the temp folder
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 1; i + 1 < args.Length; i += 2)
            options[args[i]] = args[i + 1];
        string sFolder;
        switch (args.Length % 2 == 1 ? args[0] : "")
        {
            case "update":
                sFolder = options.GetValueOrDefault("--folder", Path.Combine(AppContext.BaseDirectory, "UpdateFiles"));
                new UpdateServer(int.Parse(options.GetValueOrDefault("--port", "8701")), sFolder)
                    { iRate = int.Parse(options.GetValueOrDefault("--rate", "0")) }.Start();
                break;
            case "support":
                sFolder = options.GetValueOrDefault("--folder", Path.Combine(Path.GetTempPath(), "aid-support-" + DateTime.Now.ToString("yyyyMMdd-HHmmss")));
                new SupportServer(int.Parse(options.GetValueOrDefault("--port", "8702")), sFolder).Start();
                break;
            default:
                Console.WriteLine("usage: Servers update [--port 8701] [--folder DIR] [--rate BYTES_PER_SECOND] | Servers support [--port 8702] [--folder DIR]");
                return;
        }
        Thread.Sleep(Timeout.Infinite);
    }
}

// An HTTP server on a loopback port that hands each request to Handle on the thread pool.
public abstract class LoopbackServer
{
    public readonly string sFolder;
    private readonly HttpListener m_listener = new HttpListener();

    protected LoopbackServer(int iPort, string sFolder)
    {
        this.sFolder = Directory.CreateDirectory(sFolder).FullName;
        m_listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
    }

    public void Start()
    {
        m_listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
        foreach (string sPrefix in m_listener.Prefixes)
            Console.WriteLine(GetType().Name + " on " + sPrefix + ", folder " + sFolder);
    }

    public void Stop()
    {
        m_listener.Close();
    }

    private void Listen()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(state => Handle(context));
        }
    }

    protected abstract void Handle(HttpListenerContext context);
}
