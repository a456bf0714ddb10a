/*
 * Plays full-screen UI transition effects, each a prefab looked up by an id string. Create clones
 * that prefab under the player's UI canvas and stores the id, which also picks the sound clip.
 * Show plays the show animation and sound, waits the show duration, runs the callback, then
 * destroys the instance. Hide runs the hide animation, calls back and destroys itself. Perform
 * chains a fade-in and a fade-out, using a separate instance for each.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace GameCore
{
	public class UIScreenTransition : AgsBehaviour
	{
		public static UIScreenTransition current { get; private set; }

		public RectTransform rectTransform => transform as RectTransform;
		public Image image => this.GetComponent(ref _image);

		[SerializeField] Image _image;

		void Awake()
		{
			// Every instance sets this in Awake, so it refers to the most recently awakened
			// transition.
			current = this;
			rectTransform.SetAnchorToStretchAll(0, 0);
		}

		public void SetRaycastTarget(bool value)
		{
			image.raycastTarget = value;
		}

		public static string id_default = "uiScreenTransition";
		public static string id_startGame = "uiScreenTransition_startGame";
		public static string id_characterFall = "uiScreenTransition_characterFall";
		public static string id_characterFallLanded = "uiScreenTransition_characterFallLanded";

		public static Coroutine Perform(Action action = null)
		{
			return Perform(id_default, action);
		}
		public static Coroutine Perform(string id, Action action = null)
		{
			// The fade-out starts only when the fade-in's wait ends, after the action runs. It
			// needs a fresh instance because the fade-in one destroys itself. The returned
			// coroutine covers only the fade-in.
			return FadeIn(id, () =>
			{
				action?.Invoke();
				FadeOut(id);
			});
		}

		public string id { get; private set; }

		public static UIScreenTransition Create() => Create(id_default);
		public static UIScreenTransition Create(string id)
		{
			var cur = GameObjectExtension.CloneGameObjectAsChild(
					Util.assetManager.UIEffect.Get(id, true)?.transform,
					Util.player.uiRoot.uiCanvasRectTransform,
					true)
				.GetOrAddComponent<UIScreenTransition>();
			cur.id = id;
			return cur;
		}


		public static Coroutine ShowCharacterFall(string characterId, Action onFinish = null)
		{
			return ShowCharacterFall(id_characterFall, characterId, onFinish);
		}
		public static Coroutine ShowCharacterFallLanded(string characterId, Action onFinish = null)
		{
			return ShowCharacterFall(id_characterFallLanded, characterId, onFinish);
		}
		static Coroutine ShowCharacterFall(string effectId, string characterId, Action onFinish = null)
		{
			var cur = Create(effectId);
			var config = Util.GetConfig(characterId, true);
			// Fills the child Image named "character" from the config of characterId.
			UIFactory.SetIconFromConfig(cur.FindChild<Image>("character"), config);
			return cur.Show(onFinish);
		}

		public static Coroutine FadeIn(Action onFinish = null) => FadeIn(id_default, onFinish);
		public static Coroutine FadeIn(string id, Action onFinish = null)
		{
			return Create(id)?.Show(onFinish);
		}

		public AudioClip soundClip => Util.assetManager.Sound.Get(id);

		public Coroutine Show(Action onFinish = null)
		{
			ShowHideAnimatorExtension.Show(this);
			AudioManager.Instance.PlaySound(soundClip);
			return this.StartWaitForSecondsUnscaled(this.GetShowDuration(), () =>
			{
				// The callback runs before DestroySelf, so it can still use this instance.
				onFinish?.Invoke();
				DestroySelf();
			});
		}

		public void DestroySelf()
		{
			this.transform.DestroyGameObject();
		}

		public static Coroutine FadeOut(Action onFinish = null) => FadeOut(id_default, onFinish);
		public static Coroutine FadeOut(string id, Action onFinish = null)
		{
			return Create(id)?.Hide(onFinish);
		}


		public Coroutine Hide(Action onFinish = null)
		{
			ShowHideAnimatorExtension.Hide(this, () =>
			{
				onFinish?.Invoke();
				DestroySelf();
			});
			// A destroyed Unity object compares equal to null, so this wait ends once the hide
			// callback has destroyed the object.
			return this.StartWaitUntil(() => this == null);
		}

	}
}
