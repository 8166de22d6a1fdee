// The host: does Unity's part and no more. It registers the game's scenes, loads scene 0, runs the
// player loop and reads the user's input, one line each (see README).
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.Register();
        Console.Error.WriteLine("[Host] starting; type 'wait 5', 'tap Type.member', 'show Type.member', 'away 600', 'popup Button', 'back', 'quit'");
        Commands.Boot();
        string line;
        while (!PlayerLoop.HasQuit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            Console.WriteLine(Commands.Execute(line));
        }
        Commands.Execute("quit");
        return 0;
    }
}
