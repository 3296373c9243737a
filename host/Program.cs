using System;
using System.Linq;
using StandIn;
using UnityEngine;

/// <summary>
/// The start: boots the game on the stand-in engine, prints the scenes it passed through and every error or
/// exception the engine logged, and exits 0 only when the game reached the player's current scene.
/// </summary>
public static class Program
{
    public static int Main()
    {
        bool reached = BootScene.Boot();
        foreach (var scene in BootScene.LoadedScenes) Console.WriteLine("scene loaded: " + scene);
        var errors = Engine.Logs.Where(l => l.Type != LogType.Log && l.Type != LogType.Warning).ToList();
        foreach (var log in errors) Console.WriteLine(log);
        var current = PlayerInfo.Instance ? PlayerInfo.Instance.GetCurrentScene() : null;
        Console.WriteLine($"player's current scene: {current}; game scene: {BootScene.CurrentSceneName}; " +
                          $"frames: {Time.frameCount}; errors: {errors.Count}");
        Console.WriteLine(reached ? "reached the player's current scene" : "did NOT reach the player's current scene");
        return reached ? 0 : 1;
    }
}
