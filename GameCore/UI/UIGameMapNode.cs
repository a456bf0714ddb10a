/*
 * A clickable map node built on a Button that forwards clicks and selection events to callbacks
 * assigned from outside, with child components looked up by name on first access and cached in the
 * backing fields. It shows an icon, a row of small icons cloned from a template child, and an
 * optional outline on the background drawn through a UIImageEx added only when needed. SetAlpha
 * fades the main icon together with the small icons created by the latest SetSmallIcons call.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System;

namespace GameCore
{
    public class UIGameMapNode : AgsBehaviour, ISelectHandler
    {
        #region Cached Components
        private Button _button;
        public RectTransform rectTransform => transform as RectTransform;
        public Button button => this.GetComponent(ref _button);
        private TMP_Text _nameText;
        public TMP_Text nameText => this.FindChild<TMP_Text>(ref _nameText, nameof(nameText));
        private Image _bgImage;
        public Image bgImage => this.FindChild<Image>(ref _bgImage, nameof(bgImage));
        private Image _iconImage;
        public Image iconImage => this.FindChild<Image>(ref _iconImage, nameof(iconImage));
        private RectTransform _smallIconGroup;
        public RectTransform smallIconGroup => iconImage.FindChild<RectTransform>(ref _smallIconGroup, nameof(smallIconGroup));
        private Image _smallIconPrefab;
        public Image smallIconPrefab => smallIconGroup.FindChild<Image>(ref _smallIconPrefab, nameof(smallIconPrefab));
        private UIImageEx _imageEx;
        private UIImageEx imageEx => bgImage.GetOrAddComponent(ref _imageEx);
        #endregion

        public Action onHighlight { get; set; }
        public Action onClick { get; set; }
        public GameMapNodeData node { get; set; }
        public bool interactable { get; set; }

        public void SetOutline(float width, Color color)
        {
            // A positive width goes through imageEx, which adds the component if missing;
            // otherwise the getter is avoided so no component is added just to be removed.
            if (width > 0f)
                imageEx.SetOutline(width, color);
            else
            {
                // An existing outline is first set to the non-positive width, then its component
                // is destroyed.
                _imageEx?.SetOutline(width, color);
                Destroy(_imageEx);
            }
        }

        public void SetAlpha(float alpha)
        {
            iconImage.color = iconImage.color.SetA(alpha);
            uiSmallIconImages.Foreach(x => x.color = x.color.SetA(alpha));
        }
        
        private List<Image> uiSmallIconImages = new();
        public void SetSmallIcons(IList<Sprite> sprites)
        {
            // Clearing first means SetAlpha only touches images produced by this call.
            uiSmallIconImages.Clear();

            // A null sprite list passes a count of zero.
            smallIconPrefab.RefreshElements(sprites?.Count ?? 0, smallIconGroup, (e, i) =>
            {
                e.SetSprite(sprites[i]);
                uiSmallIconImages.Add(e);
            });
        }

        private void Awake()
        {
            // The click is routed through the onClick property, so a handler assigned after Awake
            // still fires.
            UIFactory.Bind(button, onClick: () => onClick?.Invoke()).allowSetHighlighted = false;
        }

        /// <summary>
        /// Raised by the EventSystem when this node becomes selected, such as through navigation.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            onHighlight?.Invoke();
        }
    }
}
