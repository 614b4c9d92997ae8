// The server stand-ins, one program: `update` serves the update server's files (firmware and AID manifests,
// packages, installers), `support` receives the support e-mail upload. Both listen on loopback only.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "update":
                UpdateServer.Run(args);
                break;
            case "support":
                SupportServer.Run(args);
                break;
            default:
                Console.WriteLine("usage: Servers update [options] | Servers support [options]");
                break;
        }
    }
}
