using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in is one global world, as Unity's is: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as host/Program.cs does, on a fresh scene and settings folder.</summary>
public static class Play
{
    public static string SettingsFile => Path.Combine(Application.persistentDataPath, "_Data", "settings.data");

    public static void Load(bool mobile = false, string settingsJson = null)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        if (settingsJson != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, settingsJson);
        }
        UnityEngine.Debug.enabled = false;
        Scene.Load(mobile);
    }

    /// <summary>Runs host commands, one a line, and returns what the host printed.</summary>
    public static string Do(string commands)
    {
        var output = new StringWriter();
        Program.Run(new StringReader(commands), output);
        return output.ToString();
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds.</summary>
    public static bool Until(Func<bool> condition, float seconds = 10f)
    {
        for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.Step();
        return condition();
    }

    public static bool Shown(string button) => Scene.Buttons[button].obj.activeInHierarchy;

    /// <summary>Loads, seeds the rolls if asked, waits for the title's play button and clicks it.</summary>
    public static void StartRound(bool mobile = false, int? seed = null)
    {
        Load(mobile);
        if (seed != null) UnityEngine.Random.InitState(seed.Value);
        Assert.True(Until(() => Shown(mobile ? "mobileplay" : "play")));
        Do(mobile ? "click mobileplay" : "click play");
        Engine.Run(0.2f);
    }

    /// <summary>Puts the player at the position, facing +z, as a respawn does.</summary>
    public static void Teleport(Vector3 position)
    {
        PlayerMovement.Instance.CC.enabled = false;
        PlayerMovement.Instance.transform.SetPositionAndRotation(position, Quaternion.identity);
        PlayerMovement.Instance.CC.enabled = true;
    }

    /// <summary>The point the given distance ahead of the player, one unit above the floor.</summary>
    public static Vector3 Ahead(float distance)
    {
        Transform player = PlayerMovement.Instance.transform;
        return new Vector3(player.position.x, 1f, player.position.z) + player.forward * distance;
    }
}
