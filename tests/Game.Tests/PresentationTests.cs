using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class PresentationTests
    {
        // anim.ase: 2x1 pixels, three frames of 100, 200 and 300 ms, tags "idle" (frames 0-1) and "die" (frame 2).
        static string DataPath(string name)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "tests", "Game.Tests", "Data", name);
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException(name);
        }

        static GameObject LoadEffectPrefab()
        {
            var go = new GameObject("assetManager");
            go.SetActive(false);
            var assetManager = go.AddComponent<AssetManager>();
            var path = Path.Combine(Path.GetTempPath(), "slash-" + Guid.NewGuid().ToString("N") + ".ase");
            File.Copy(DataPath("anim.ase"), path);
            try
            {
                return assetManager.GetOrLoadAllExternalFile(path).OfType<GameObject>().Single();
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void An_ase_effect_loads_as_a_prefab_whose_tags_play_frame_by_frame_on_the_frame_loop()
        {
            EngineLoop.Reset();
            var prefab = LoadEffectPrefab();
            var clips = prefab.GetComponent<SpriteAnimator>().animations;
            Assert.Equal(new[] { "idle", "die" }, clips.Select(x => x.name));
            Assert.Equal(0.3f, clips[0].duration, 4);
            var frames = clips[0].frames.Concat(clips[1].frames).Select(x => x.sprite).ToArray();

            var effect = Object.Instantiate(prefab, new GameObject("stage").transform);
            var anim = effect.GetComponent<SpriteAnimator>();
            var renderer = effect.GetComponent<SpriteRenderer>();
            EngineLoop.Tick();
            Assert.Equal("idle", anim.playingAnimation.name);
            Assert.Same(frames[0], renderer.sprite);
            EngineLoop.Tick(5);
            Assert.Same(frames[1], renderer.sprite);
            EngineLoop.Tick(10);
            Assert.Same(frames[0], renderer.sprite);

            anim.Play("idle");
            Assert.Same(frames[0], renderer.sprite);
            anim.Play("die");
            Assert.Same(frames[2], renderer.sprite);
            anim.Playback("unknown");
            Assert.Equal("die", anim.playingAnimation.name);
            Assert.Equal(0, prefab.GetComponent<SpriteAnimator>().animations[1].time);
        }

        [Fact]
        public void A_UI_image_shows_a_model_animation_on_unscaled_time_while_the_game_is_paused()
        {
            EngineLoop.Reset();
            var model = Object.Instantiate(LoadEffectPrefab());
            var frames = model.GetComponent<SpriteAnimator>().animations[0].frames;
            var image = new GameObject("icon").AddComponent<RectTransform>().gameObject.AddComponent<Image>();
            Assert.True(image.SetModel(model.transform));

            Time.timeScale = 0;
            EngineLoop.Tick(6);
            Assert.Same(frames[0].sprite, model.GetComponent<SpriteRenderer>().sprite);
            Assert.Same(frames[1].sprite, image.sprite);

            var icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 1);
            image.SetModelOrIcon(null, icon);
            EngineLoop.Tick();
            Assert.False(image.GetComponent<SpriteAnimator>());
            Assert.Same(icon, image.sprite);
        }

        [Fact]
        public void A_late_action_set_again_while_it_runs_runs_again_at_its_new_frame()
        {
            EngineLoop.Reset();
            var runs = new List<string>();
            LateActionInvoker.Instance.Set("apply", () =>
            {
                runs.Add("first");
                LateActionInvoker.Instance.Set("apply", () => runs.Add("again"), 1);
            });
            EngineLoop.Tick(3);
            Assert.Equal(new[] { "first", "again" }, runs);
        }

        [Fact]
        public void Music_started_by_a_scene_object_fades_out_to_a_pause_resumes_and_cross_fades_to_another_clip()
        {
            EngineLoop.Reset();
            var title = new AudioClip { name = "title" };
            new GameObject("music").AddComponent<PlaybackMusicOnStart>().clip = title;
            EngineLoop.Tick();
            var source = Singleton<AudioManager>.Instance.musicSource;
            Assert.Same(title, source.clip);
            Assert.True(source.isPlaying && source.loop);
            Assert.Equal(1, source.volume);

#pragma warning disable CS0612
            Util.PauseMusicWithFade();
            EngineLoop.Tick(50);
            Assert.Equal(0.5f, source.volume, 3);
            Assert.True(source.isPlaying);
            EngineLoop.Tick(51);
            Assert.False(source.isPlaying);
            Util.UnpauseMusic();
#pragma warning restore CS0612
            EngineLoop.Tick();
            Assert.True(source.isPlaying);
            Assert.Equal(1, source.volume);

            var am = Singleton<AudioManager>.Instance;
            var shop = new AudioClip { name = "shop" };
            am.CrossFadeMusic(shop, 1, true);
            EngineLoop.Tick(25);
            Assert.Same(shop, am.musicSource.clip);
            Assert.Equal(0.5f, am.musicSource.volume, 3);
            Assert.Equal(0.5f, source.volume, 3);
            EngineLoop.Tick(26);
            Assert.False(source.isPlaying);
            Assert.Equal(1, am.musicSource.volume);

            am.CrossFadeMusic(shop, 1, true);
            am.pitch = 0.5f;
            EngineLoop.Tick();
            Assert.Same(shop, am.musicSource.clip);
            Assert.True(am.musicSource.isPlaying);
            Assert.Equal(0.5f, am.musicSource.pitch);
        }

        [Fact]
        public void A_tab_group_makes_one_button_per_option_and_reuses_them_when_the_options_change()
        {
            EngineLoop.Reset();
            var tabs = new GameObject("uiTabGroup").AddComponent<RectTransform>().gameObject.AddComponent<UITabGroup>();
            var chosen = new List<string>();
            TabOption Option(string name) => TabOption.Create(name, () => chosen.Add(name));

            tabs.SetOptions(new[] { Option("settings"), Option("map"), Option("quit") });
            var buttons = tabs.buttonGroup.GetComponentsInChildren<UIButton>();
            Assert.Equal(new[] { "settings", "map", "quit" }, buttons.Select(x => x.textString));
            Assert.False(tabs.buttonPrefab.gameObject.activeSelf);

            tabs.SetOptions(new[] { Option("settings"), Option("title") });
            var shown = tabs.buttonGroup.GetComponentsInChildren<UIButton>();
            Assert.Equal(new[] { "settings", "title" }, shown.Select(x => x.textString));
            Assert.Equal(buttons.Take(2), shown);
            Assert.Equal(4, tabs.buttonGroup.childCount);

            shown[1].onClick();
            Assert.Equal(new[] { "title" }, chosen);
        }
    }
}
