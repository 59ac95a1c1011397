using System;
using System.IO;

/// <summary>
/// The host's command line: dotnet run --project host [--data DIR] [--autoStart N] [--editor [--shooter|--sandbox]] [FILE]
/// Reads player commands one a line from FILE or standard input and prints each command's output.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        HostOptions options = new HostOptions();
        string file = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": options.DataDir = args[++i]; break;
                case "--autoStart": options.AutoStart = int.Parse(args[++i]); break;
                case "--editor": options.Editor = true; break;
                case "--shooter": options.Shooter = true; break;
                case "--sandbox": options.Sandbox = true; break;
                default: file = args[i]; break;
            }
        }

        Console.Write(GameHost.Start(options));
        TextReader input = file != null ? new StreamReader(file) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (file != null && line.Trim().Length > 0)
            {
                Console.WriteLine("> " + line);
            }
            Console.Write(GameHost.Execute(line));
            if (line.Trim() == "quit" || UnityEngine.Application.HostQuitRequested)
            {
                break;
            }
        }
        return 0;
    }
}
