// Stand-in for the update servers the AID fetches from (updates.example and firmware-updates.example): it serves the
// files of a folder over HTTP on a loopback port, each at its path under the folder (the AID reaches it through the
// setting AID_UPDATE_SERVER); --rate slows the packages and installers (not the manifests) so that a download's
// progress can be watched.
// Also usable in-process: new UpdateServer(port, folder).Start().
using System;
using System.IO;
using System.Net;
using System.Threading;

public class UpdateServer
{
    public readonly string sFolder;
    // bytes a second for all but the manifests, 0 for no limit
    public int iRate;
    private readonly HttpListener m_listener = new HttpListener();

    public UpdateServer(int iPort, string sFolder)
    {
        this.sFolder = Path.GetFullPath(sFolder);
        m_listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
    }

    public void Start()
    {
        m_listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
        foreach (string sPrefix in m_listener.Prefixes)
        {
            Console.WriteLine("Update server on " + sPrefix + ", serving " + sFolder);
        }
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
            ThreadPool.QueueUserWorkItem(state => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        string sPath = Path.GetFullPath(Path.Combine(sFolder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
        try
        {
            if (!sPath.StartsWith(sFolder + Path.DirectorySeparatorChar) || !File.Exists(sPath))
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                byte[] data = File.ReadAllBytes(sPath);
                bool bSlow = iRate > 0 && !sPath.EndsWith(".manifest");
                int iChunk = bSlow ? Math.Max(iRate / 10, 1) : Math.Max(data.Length, 1);
                context.Response.ContentLength64 = data.Length;
                for (int i = 0; i < data.Length; i += iChunk)
                {
                    context.Response.OutputStream.Write(data, i, Math.Min(iChunk, data.Length - i));
                    if (bSlow)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            Console.WriteLine(context.Response.StatusCode + " " + context.Request.Url.AbsolutePath);
            context.Response.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine("Stopped " + context.Request.Url.AbsolutePath + ": " + e.Message);
            context.Response.Abort();
        }
    }

    public static void Run(string[] args)
    {
        int iPort = 8701;
        int iRate = 0;
        string sFolder = Path.Combine(AppContext.BaseDirectory, "UpdateFiles");
        try
        {
            for (int i = 1; i < args.Length; i += 2)
            {
                string sValue = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("No value for " + args[i]);
                switch (args[i])
                {
                    case "--port": iPort = int.Parse(sValue); break;
                    case "--folder": sFolder = sValue; break;
                    case "--rate": iRate = int.Parse(sValue); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            new UpdateServer(iPort, sFolder) { iRate = iRate }.Start();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            Console.WriteLine("Options: --port 8701 --folder <the UpdateFiles folder beside the program> --rate <bytes a second, 0 for no limit>");
            return;
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
