/*
 * Base class for UI layers that tracks every enabled overlay in a static list whose last entry is
 * the current one, and raises global open and close events. All three ways of closing end in
 * Close, which raises the close event and destroys the game object. It also fetches the sprites of
 * all child images again from the asset manager whenever assets are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Le = System.Linq.Enumerable;
namespace GameCore {
    public class UIOverlay : AgsBehaviour {
        public static readonly List<UIOverlay> allEnabledOverlays = new();
        /// <summary>
        /// The most recently enabled overlay that is still enabled; null when there are none.
        /// </summary>
        public static UIOverlay currentUIOverlay => allEnabledOverlays.LastOrDefault();
        public static readonly AgsAction<UIOverlay> onOpenAnyOverlay = new AgsAction<UIOverlay>();
        public static readonly AgsAction<UIOverlay> onCloseAnyOverlay = new AgsAction<UIOverlay>();
        private CanvasGroup _canvasGroup;
        public CanvasGroup canvasGroup => this.GetOrAddComponent(ref _canvasGroup);

        public bool interactable {
            get => canvasGroup.interactable;
            set => canvasGroup.interactable = value;
        }

        public virtual void Open() {
            this.Show();
            onOpenAnyOverlay.Invoke(this);
        }
        public bool isShowing => this.GetShowHide();
        /// <summary>
        /// Hides at once, then runs onFinish and Close from the screen transition's callback.
        /// </summary>
        public virtual void CloseWithTransition(Action onFinish = null) {
            Util.PlaySound(SoundIds.uiWindowClose);
            this.Hide();
            UIScreenTransition.Perform(() => {
                onFinish?.Invoke();
                Close();
            });
        }
        public virtual void CloseWithAnimation(Action onFinish = null) {
            this.Hide(() => {
                onFinish?.Invoke();
                Close();
            });
        }
        public virtual void Close() {            
            onCloseAnyOverlay.Invoke(this);
            this.DestroyGameObject();
        }
        /// <summary>
        /// Keeps each image's previous sprite name, so an image whose sprite is null can still be
        /// looked up by name on a later reload.
        /// </summary>
        private Dictionary<Image, string> spriteNames = new();
        
        protected virtual void Awake() {
            AgsUtil.ListenEvent(this, AssetManager.onReload, RefreshSpritesForReload);
        }

        protected virtual void Start() {
            RefreshSpritesForReload();
        }

        protected void RefreshSpritesForReload() {
            // Unity's == treats a destroyed object as null, so a reload event that arrives after
            // destruction does nothing.
            if (this == null) return;
            var images = this.GetComponentsInChildren<Image>(true);
            if (images == null)
                return;
            images.Foreach(x => {
                var s = x.sprite != null ? Util.assetManager.Sprite.Get(x.sprite.name, false) : (spriteNames.TryGetValue(x, out var spriteName)) ? Util.assetManager.Sprite.Get(spriteName, false) : null;
                if (s != null) {
                    spriteNames[x] = x.sprite?.name;
                    x.sprite = s;
                }
            });
        }

        protected virtual void OnDestroy() {}

        protected virtual void OnDisable() {
            allEnabledOverlays.Remove(this);
            // Also prunes entries whose objects have been destroyed.
            allEnabledOverlays?.RemoveAll(x => x == null);
        }

        protected virtual void OnEnable() {
            allEnabledOverlays.Add(this);
        }
    }
}
