// The start of DIVE: what the Unity Player does for this app. Usage:
//   dotnet run --project player -- --server http://127.0.0.1:5080 --data <folder> [--script <file>] [--import <p>/<i>/<b>/<a>]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace DivePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = null, data = null, script = null;
            // Arguments are read as flag/value pairs. Unknown flags are skipped along with their
            // value, and a lone last argument is ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--server": server = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--script": script = args[i + 1]; break;
                    case "--import": Scenes.import = args[i + 1]; break;
                }
            }
            if (server == null || data == null)
            {
                Console.Error.WriteLine("usage: --server <url> --data <folder> [--script <file>]");
                // Exit code 2 means --server or --data is missing.
                return 2;
            }
            PlayerHost host = new PlayerHost(server, data);
            host.Start();
            // Les commandes arrivent d'un autre fil ; les images tournent en attendant.
            BlockingCollection<string> commands = new BlockingCollection<string>();
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            // A background thread never keeps the process alive. When input ends it just stops,
            // and frames keep running until a quit command or an engine quit request.
            new Thread(() =>
            {
                string read;
                while ((read = input.ReadLine()) != null)
                {
                    commands.Add(read);
                }
            }) { IsBackground = true }.Start();
            while (!host.quit)
            {
                // At most one command runs per pass, otherwise a frame runs, so the scene keeps
                // updating while no input arrives.
                if (commands.TryTake(out string line))
                {
                    Console.Write(host.Execute(line));
                }
                else
                {
                    host.Frame();
                }
            }
            return 0;
        }
    }
}
