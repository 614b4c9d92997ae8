// Stand-in for the support server that EmailForm posts the logs to: it takes the multipart POST on a loopback port and
// keeps each zip, with its EmailContent header beside it (same name, .json), in a folder it names when it starts;
// answers 200, or 400 when the POST holds no file. Also usable in-process: new SupportServer(port, folder).Start().
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public class SupportServer : LoopbackServer
{
    public SupportServer(int iPort, string sFolder) : base(iPort, sFolder)
    {
    }

    protected override void Handle(HttpListenerContext context)
    {
        context.Response.StatusCode = Keep(context.Request) ? 200 : 400;
        context.Response.Close();
    }

    // Keeps the file part of the multipart body, read one char per byte, and the EmailContent header.
    private bool Keep(HttpListenerRequest request)
    {
        MemoryStream body = new MemoryStream();
        request.InputStream.CopyTo(body);
        string sBody = Encoding.Latin1.GetString(body.ToArray());
        Match boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)");
        if (!boundary.Success)
        {
            return false;
        }
        foreach (string sPart in sBody.Split("--" + boundary.Groups[1].Value))
        {
            Match file = Regex.Match(sPart, "filename=\"?([^\";\r\n]+)");
            int iStart = sPart.IndexOf("\r\n\r\n");
            if (!file.Success || iStart < 0)
            {
                continue;
            }
            string sPath = Path.Combine(sFolder, Path.GetFileName(file.Groups[1].Value));
            byte[] abData = Encoding.Latin1.GetBytes(sPart.Substring(iStart + 4, sPart.Length - iStart - 6));
            File.WriteAllBytes(sPath, abData);
            File.WriteAllText(Path.ChangeExtension(sPath, ".json"), request.Headers["EmailContent"] ?? "");
            Console.WriteLine("Kept " + sPath + " (" + abData.Length + " bytes), EmailContent: " + request.Headers["EmailContent"]);
            return true;
        }
        return false;
    }
}
