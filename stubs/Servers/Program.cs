// Starts a stand-in server on this machine until the process is stopped:
//   Servers.exe update URL VERSION PROMPT FOLDER    the update server replacement
//   Servers.exe account URL                         the account server stand-in
using System;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (StubServer server = args[0] == "update"
                       ? new UpdateServer(args[1], args[2], bool.Parse(args[3]), args[4])
                       : (StubServer)new AccountServer(args[1]))
            {
                Console.WriteLine(args[0] + " server on " + server.Url);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
