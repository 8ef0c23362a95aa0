// The start: `dotnet run --project player -- [first-scene] [--script FILE] [--seed N] [--prefs FILE] [--deny-permission N]`.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = Host.DefaultScene, script = null, prefs = null;
        int seed = 0;
        // Each flag takes the argument after it. Any other argument names the first scene, so with
        // several the last one wins: `Map Loader` starts Loader.
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--script": script = args[++i]; break;
                case "--seed": seed = int.Parse(args[++i]); break;
                case "--prefs": prefs = args[++i]; break;
                case "--deny-permission": UniAndroidPermission.Refusals = int.Parse(args[++i]); break;
                default: scene = args[i]; break;
            }
        }
        var host = new Host(scene, seed, prefs);
        // Without --script the commands come from standard input. Run stops at end of input, after
        // `quit`, or once the application asks to quit.
        using (var input = script != null ? new StreamReader(script) : Console.In) host.Run(input);
        return 0;
    }
}
