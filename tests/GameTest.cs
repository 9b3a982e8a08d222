// Base of the tests: each starts from cleared PlayerPrefs and a freshly loaded scene 0 of the
// start, drives it with the host's typed commands, and ends by unloading every object.
using System;
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    static readonly string prefsFile = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".txt");

    protected GameTest()
    {
        Console.SetOut(log);
        Engine.UnloadAll();
        PlayerPrefs.FilePath = prefsFile;
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1f;
        MainMenu.godMode = false;
        PhotonServer.Reset();
        UnityEngine.Purchasing.StandardPurchasingModule.TestPaid = false;
        Host.Setup();
    }

    /// Loads the menu as at launch, after the given prefs were saved.
    protected void StartMenu()
    {
        if (PlayerPrefs.GetInt("Version", 0) == 0) PlayerPrefs.SetInt("Version", 1004);
        Host.Start();
    }

    /// Starts the given sector offline from the menu and runs until the player has spawned.
    protected void StartLevel(string map = "map1", int sector = 0, float seconds = 3f)
    {
        PlayerPrefs.SetInt("tutorPassed", 1);
        StartMenu();
        Do("send MainMenu OpenLevelsContainer False");
        Do("send LevelChoose SelectMap " + Array.IndexOf(MenuScene.MenuMaps, map));
        Do("send " + map + " StartLocation " + sector);
        Do("wait " + seconds);
    }

    protected void Do(params string[] lines)
    {
        foreach (string line in lines) Host.Execute(line);
    }

    protected string Log { get { return log.ToString(); } }

    protected static T Find<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        Assert.True(go != null, "no active object " + name);
        return go.GetComponent<T>();
    }

    public void Dispose()
    {
        Engine.UnloadAll();
        File.Delete(prefsFile);
        Console.SetOut(console);
        if (Log.Contains("Exception")) console.WriteLine(Log);
    }
}
