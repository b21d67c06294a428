using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: runs the game against the in-process backend stand-in. Each line typed on standard
/// input is one tap (see README); after it the game runs for a second and the new screen lines print.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        using var app = new GameApp(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "GameData"));
        Host.Log = line => Console.WriteLine("log: " + line);
        Facebook.Unity.FacebookHost.User = ("100001", "Fb Player", "fb.player@example.com", null);
        VoxelBusters.NativePlugins.NativePluginsHost.GameUser = ("g100001", "GpPlayer");
        foreach (var key in GameSettings.Products.Keys)
            VoxelBusters.NativePlugins.NativePluginsHost.Prices[Application.identifier + "." + key] = $"${GameSettings.Products[key][0]}.00";
        app.Boot();
        Host.RunSeconds(1);
        Print(app);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit" && !Application.QuitRequested)
        {
            if (line.Trim() == "screen") { GameApp.Screen().ForEach(l => Console.WriteLine("  " + l)); continue; }
            var error = app.Do(line);
            if (error != null) Console.WriteLine("? " + error);
            Host.RunSeconds(1);
            Print(app);
        }
    }

    static void Print(GameApp app)
    {
        foreach (var l in app.Changes()) Console.WriteLine("  " + l);
    }
}
