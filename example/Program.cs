// The host's part, a console program: builds what the engine would load from the scenes and
// prefabs, and runs frames from commands typed on standard input (see README.md).
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Host.Boot(Environment.GetEnvironmentVariable("GAME_DATA"));
        Host.Start(args.Length > 0 ? args[0] : "Splash");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            string output = Host.Execute(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        return 0;
    }
}
