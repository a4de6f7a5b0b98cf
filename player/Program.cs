// The start of the game: dotnet run --project player [--data DIR] [--hold-key Z] [--seed N] [--defs-url URL] [--tv]
// Reads commands one a line (see README); Debug.Log goes to stderr, command output to stdout.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".slots-data");
        KeyCode held = KeyCode.None;
        int seed = Environment.TickCount;
        string defsUrl = null;
        for (int i = 0; i < args.Length; i += 2)
        {
            if (args[i] == "--tv")
            {
                // The device reports the TV (leanback) feature, as an Android TV does.
                AndroidDevice.Features.Add("android.software.leanback");
                i--;
                continue;
            }
            if (i + 1 >= args.Length) { Console.Error.WriteLine("missing value for " + args[i]); return 2; }
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--hold-key": held = (KeyCode)Enum.Parse(typeof(KeyCode), args[i + 1], true); break;
                case "--seed": seed = int.Parse(args[i + 1]); break;
                case "--defs-url": defsUrl = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }

        var host = new Host(data, held, seed, defsUrl);
        Console.WriteLine(host.Show());
        string line;
        while (!host.Quit && (line = Console.ReadLine()) != null)
        {
            var output = host.Run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        return 0;
    }
}
