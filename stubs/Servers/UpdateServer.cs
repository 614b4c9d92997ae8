// Stand-in for the update servers the AID fetches from (updates.example and firmware-updates.example): it serves the
// files of a folder over HTTP on a loopback port, each at its path under the folder (the AID reaches it through the
// setting AID_UPDATE_SERVER); --rate slows the packages and installers (not the manifests) so that a download's
// progress can be watched.
// Also usable in-process: new UpdateServer(port, folder).Start().
using System;
using System.IO;
using System.Net;
using System.Threading;

public class UpdateServer : LoopbackServer
{
    // bytes a second for all but the manifests, 0 for no limit
    public int iRate;

    public UpdateServer(int iPort, string sFolder) : base(iPort, sFolder)
    {
    }

    protected override void Handle(HttpListenerContext context)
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
}
