// Stand-in for the real GPU miner that MainForm starts: no GPU, no OpenCL and no network.
// It answers only the two calls that the form makes, so the form's start, stop, exit and
// device check can run on a machine without the real miner.
using System;
using System.Threading;

namespace MinerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--list-devices")
            {
                Console.WriteLine("GPU 0: stand-in device (no OpenCL)");
                // A listing may also warn on stderr; a test sets how many lines, to fill its pipe.
                int warnings;
                int.TryParse(Environment.GetEnvironmentVariable("MINER_STANDIN_WARNINGS"), out warnings);
                for (int i = 1; i <= warnings; i++) Console.Error.WriteLine("stand-in warning " + i + ": no OpenCL platform");
                return 0;
            }
            // The form passes --pool HOST:PORT --user USER --api-port N; each value follows its flag.
            string pool = "";
            string user = "";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--pool") pool = args[i + 1];
                else if (args[i] == "--user") user = args[i + 1];
            }
            Console.WriteLine("stand-in miner: pool " + pool + ", user " + user);
            // A miner runs until it is killed, so the stand-in prints a line about once a second.
            for (int n = 1; ; n++)
            {
                Thread.Sleep(1000);
                Console.WriteLine("stand-in miner: running " + n + " s");
            }
        }
    }
}
