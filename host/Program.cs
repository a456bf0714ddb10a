// The host: what Unity does for the game and no more. It builds the game's scene (the root objects with the
// game's own components, as the scene file would hold them), loads it, runs the engine stand-in's frames, and
// hands each line typed on standard input to the game's debug console (the Tester runs it). The log goes to the console.
using System;
using System.Collections.Concurrent;
using System.Threading;
using GameCore;
using IngameDebugConsole;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    const int framesPerLine = 60;

    static int Main()
    {
        EngineLoop.RegisterScene(HostScene.name, HostScene.Build);
        SceneManager.LoadScene(HostScene.name);
        EngineLoop.Tick(framesPerLine);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var line, 15))
            {
                if (line.Trim() is "quit" or "exit") break;
                Debug.Log("> " + line);
                DebugLogConsole.ExecuteCommand(line);
                EngineLoop.Tick(framesPerLine);
            }
            else
            {
                EngineLoop.Tick();
            }
        }

        Application.Quit();
        return 0;
    }
}

public static class HostScene
{
    public const string name = "Main";

    // The build's AppConfig prefab (Resources/AppConfig): a playtest build, so the demo, release and debugging
    // gates keep their answers (release-only content stays locked, no cheats unlocked).
    public static void LoadAppConfig()
    {
        var prefab = Resources.Load<GameObject>(nameof(AppConfig));
        if (prefab.GetComponent<AppConfig>()) return;
        var config = prefab.AddComponent<AppConfig>();
        config.versionCode = "0.1.0";
        config.SetDevelopmentStage(DevelopmentStage.Playtest);
    }

    // The scene: App at the root, holding the managers, the UI root (canvas, event system, camera), the game and the tester.
    public static void Build()
    {
        LoadAppConfig();
        var app = new GameObject(nameof(App)).AddComponent<App>();
        Child<AssetManager>(app, nameof(AssetManager));
        Child<ConfigManager>(app, nameof(ConfigManager));
        var uiRoot = Child<UIRoot>(app, nameof(UIRoot));
        var canvas = Child<Canvas>(uiRoot, "uiCanvas");
        canvas.gameObject.AddComponent<RectTransform>();
        canvas.gameObject.AddComponent<CanvasScaler>();
        Child<EventSystem>(uiRoot, "uiEventSystem");
        canvas.worldCamera = Child<Camera>(uiRoot, "uiCamera");
        Child<Game>(app, nameof(Game));
        Child<Tester>(app, nameof(Tester));
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }
}
