// Stand-in for the maker's servers (plain stand-in): starts VcamServer on 127.0.0.1.
//   VcamService.exe [--port 8000] [--releases <folder>] <login>:<password> ...
using System;
using System.Collections.Generic;
using System.Threading;

namespace VcamService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 8000;
            string releases = null;
            var accounts = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--releases") releases = args[++i];
                else
                {
                    var account = args[i].Split(new[] { ':' }, 2);
                    accounts[account[0]] = account.Length > 1 ? account[1] : "";
                }
            }
            using (var server = new VcamServer(port, releases, accounts))
            {
                server.Start();
                Console.WriteLine($"Serving {server.BaseAddress} for {accounts.Count} account(s); subscriptions are inactive.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
