using System;
using System.IO;
using GameCore;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    // A test's own world: its data folder, and for the tests of config documents a Resources folder that holds
    // only the files the test gives; the host's scene is built on it.
    public abstract class TestWorld : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected string dataPath => Path.Combine(root, "data");

        // The fields every config document stands on: a config's parent and a field's value type.
        protected const string baseFields = @"[type_Field#字段]

[field_inheritId#继承]
field_inheritId: type_Field
field_fieldType: ObjId

[field_fieldType#字段类型]
field_inheritId: type_Field
field_fieldType: String

";

        protected TestWorld() => Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);

        protected void BuildScene(params (string path, string text)[] resources)
        {
            foreach (var (path, text) in resources)
            {
                var file = Path.Combine(root, "Resources", path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", Path.Combine(root, "Resources"));
            EngineLoop.Reset();
            HostScene.Build();
        }

        // The start as the host makes it, on the project's Resources.
        protected App StartApp()
        {
            Directory.CreateDirectory(dataPath);
            EngineLoop.Reset();
            EngineLoop.RegisterScene(HostScene.name, HostScene.Build);
            SceneManager.LoadScene(HostScene.name);
            EngineLoop.Tick(5);
            return App.main;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", null);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }
}
