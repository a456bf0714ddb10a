/*
 * Shows one inventory cell in Unity UI: the item drawn is either one set directly or the item of a
 * bound InventorySlot, with the slot's own item used for the background and star. Child images and
 * texts are looked up on demand under the slot and its content child. Refresh rebuilds the name,
 * count, price, description, icon, glow, star and progress bar from the item's config, and hides
 * the content when there is no config. RefreshPorts separately lays out the per-direction port
 * images, using the owning group to find neighbours by coordinate. Pointer and select events are
 * passed on to assignable delegates, and short unscaled-time tweens drive the show, fly-in and
 * gain animations.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace GameCore
{
    public class UIInventorySlot : AgsBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IDropHandler, ISelectHandler, ISelectionMarkRect
    {
        [ShowMembersInInspector(foldout = false)]
        public InventorySlot slot { get; private set; }

        /// <summary>
        /// A missing slot reads as a count of 0, so Refresh shows no count text for it.
        /// </summary>
        public double itemCount => slot?.itemCount ?? 0;

        /// <summary>
        /// Item set by SetItem. When it is non-null it overrides the slot's item, and SetSlot
        /// clears it.
        /// </summary>
        Item _item;

        [ShowMembersInInspector(ignoreDefaults = true)]
        public Item item => _item ?? slot?.item;
        
        [HideInInspector]
        public ConfigAccessor itemConfig => this.item?.config;

        Item _selfItem;

        [ShowMembersInInspector(foldout = false)]
        public Item selfItem
        {
            // The setter stores only the override; clearing it to null falls back to the slot's
            // self item.
            get => _selfItem ?? slot?.selfItem;
            set => _selfItem = value;
        }

        [ShowMembersInInspector(ignoreDefaults = true)]
        public ConfigAccessor selfItemConfig => this.selfItem?.config;

        /// <summary>
        /// False when there is no item, and also when the item exists but is not valid.
        /// </summary>
        public bool hasItem => this.item?.isValid ?? false;
        
        public Inventory inventory => slot?.ownerInventory;

        /// <summary>
        /// Grid position used to find neighbouring slots for ports. A null value is treated as the
        /// origin when neighbours are computed.
        /// </summary>
        public Vector3Int? coord { get; set; }

        UnityEngine.UI.Image _slotBgImage;
        public UnityEngine.UI.Image slotBgImage => this.FindChild(ref _slotBgImage);

        UnityEngine.UI.Image _slotStarImage;
        public UnityEngine.UI.Image slotStarImage => slotBgImage.FindChild(ref _slotStarImage);

        UnityEngine.UI.Image _starImage;
        public UnityEngine.UI.Image starImage => content?.FindChild(ref _starImage);

        RectTransform _content;
        public RectTransform content => this.FindChild(ref _content);

        TMP_Text _nameText;
        public TMP_Text nameText => content.FindChild(ref _nameText);

        TMP_Text _countText;
        public TMP_Text countText => content.FindChild(ref _countText);

        UIImageEx _iconImage;
        public UIImageEx iconImage => content.FindChildOrAddComponent(ref _iconImage);

        UnityEngine.UI.Image _bgImage;
        public UnityEngine.UI.Image bgImage => content.FindChild(ref _bgImage);

        UIImageEx _bgImageEx;
        public UIImageEx bgImageEx => bgImage.IfNotNull(r => r.GetOrAddComponent(ref _bgImageEx));

        UnityEngine.UI.Image _bgGlowImage;
        public UnityEngine.UI.Image bgGlowImage => bgImage?.FindChild(ref _bgGlowImage);

        UIImageEx _bgGlowImageEx;
        public UIImageEx bgGlowImageEx => bgGlowImage?.GetOrAddComponent(ref _bgGlowImageEx);

        UnityEngine.UI.Image _selectionMark;
        public UnityEngine.UI.Image selectionMark => this.FindChild(ref _selectionMark);

        UnityEngine.UI.Image _forgeMark;
        public UnityEngine.UI.Image forgeMark => this.FindChild(ref _forgeMark);

        TMP_Text _descriptionText;
        public TMP_Text descriptionText => content.FindChild(ref _descriptionText);

        UnityEngine.UI.Image _smallIconImage;
        public UnityEngine.UI.Image smallIconImage => content.FindChild(ref _smallIconImage);

        UnityEngine.UI.Image _referenceIcon;
        public UnityEngine.UI.Image referenceIcon => this.FindChild(ref _referenceIcon);

        Transform _cellPortGroup;
        public Transform cellPortGroup => content.FindChild(ref _cellPortGroup);

        UIImageEx _cellPortPrefab;
        public UIImageEx cellPortPrefab => cellPortGroup.FindChildOrAddComponent(ref _cellPortPrefab);

        UIItemProgressBar _progressBar;
        public UIItemProgressBar progressBar => content.FindChildOrAddComponent(ref _progressBar);

        TMP_Text _priceText;
        public TMP_Text priceText => content.FindChild(ref _priceText);

        public bool allowSlotBg { get; set; } = true;

        CanvasGroup _contentCanvasGroup;
        public CanvasGroup contentCanvasGroup => content.GetComponent(ref _contentCanvasGroup);

        UnityEngine.UI.Image _image;
        public UnityEngine.UI.Image image => this.GetComponent(ref _image);

        UnityEngine.UI.Button _button;
        public UnityEngine.UI.Button button => this.GetComponent(ref _button);

        UIButton _uiButton;
        UIButton uiButton => this.GetOrAddComponent(ref _uiButton);

        public Action onClick { get; set; }
        public Action onHighlight { get; set; }

        public Action<PointerEventData> onPointerDown { get; set; }
        public Action<PointerEventData> onPointerUp { get; set; }
        public Action<PointerEventData> onBeginDrag { get; set; }
        public Action<PointerEventData> onDrag { get; set; }
        public Action<PointerEventData> onDrop { get; set; }

        public new RectTransform rectTransform => base.transform as RectTransform;

        public Vector2 size => rectTransform.sizeDelta;

        public UIInventorySlotGroup group { get; set; }

        public bool allowPriceText { get; set; }

        public bool selected
        {
            // Visibility of the selection mark child is the selected state itself; with no mark
            // child this reads as false and setting it does nothing.
            get => selectionMark?.GetShowHide() == true;
            set => selectionMark?.SetShowHide(value);
        }

        public bool forgeMarkEnabled
        {
            get => forgeMark?.GetShowHide() == true;
            set => forgeMark?.SetShowHide(value);
        }

        public bool allowLockedAndUndiscovered { get; set; }

        public bool isHighlighted => uiButton?.isHighlighted == true;

        public Func<UnityEngine.InputSystem.InputAction> getShortcutInputAction { get; set; }

        internal UIInventorySlot draggingSourceUIItem { get; set; }

        internal Vector3Int draggingOffset { get; set; }

        CanvasGroup _canvasGroup;
        public CanvasGroup canvasGroup => this.GetOrAddComponent(ref _canvasGroup);

        public bool allowNameText { get; set; }

        public int lastDisableFrameCount { get; private set; }

        public bool allowShortcutText { get; set; }

        public bool interactable
        {
            // Compares against false, so a missing canvas group reads as interactable.
            get => canvasGroup?.interactable != false;
            set => canvasGroup?.With(x => x.interactable = value);
        }

        public bool blocksRaycasts
        {
            get => canvasGroup?.blocksRaycasts != false;
            set => canvasGroup?.With(x => x.blocksRaycasts = value);
        }

        public RectTransform GetSelectionMarkRect()
        {
            // Falls back to the whole slot's rect when there is no selection mark child.
            return selectionMark?.rectTransform ?? rectTransform;
        }

        public string GetSelectionMarkText()
        {
            return group?.GetSlotSelectionMarkText(this);
        }

        void Awake()
        {
            // Each slot starts with the resonance icon hidden and no reference icon, until callers
            // switch them on.
            SetResonanceActive(false);
            SetReferenceIcon(null);
        }

        void OnEnable()
        {
            Refresh();
        }

        void OnDisable()
        {
            // Records the frame on which the slot was last disabled, so callers can compare it
            // with Time.frameCount.
            lastDisableFrameCount = Time.frameCount;
        }

        public void SetSelected(bool value)
        {
            this.selected = value;
        }

        public void SetActiveContent(bool value)
        {
            content?.SetActive(value);
        }

        public void PlayShowAnim(int siblingIndex)
        {
            var startTime = Time.unscaledTime;

            const float dur = 0.25f;
            // Staggers slots by 0.02 s per sibling. For example, index 5 waits 0.1 s, so the
            // updater runs for 0.35 s in total.
            var delay = 0.02f * siblingIndex;

            this.transform.localScale = Vector3.one * 0.75f;
            canvasGroup.alpha = 0;

            this.SetUpdaterForSecondsUnscaled("PlayShowAnim",
                dur + delay,
                () =>
                {
                    // t is negative during the delay, and Lerp clamps it, so the slot stays at
                    // 0.75 scale and alpha 0 until its turn comes.
                    var t = (Time.unscaledTime - startTime - delay) / dur;
                    // Lerps from the current value rather than from the start value, which gives
                    // an ease-out toward full size. The end callback snaps scale and alpha to
                    // exact values.
                    this.transform.localScale = Vector3.Lerp(this.transform.localScale, Vector3.one, t);
                    canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, t);
                },
                () =>
                {
                    this.transform.localScale = Vector3.one;
                    canvasGroup.alpha = 1;
                });
        }

        public void FlyFrom(Vector3? startPos, System.Action onEnd = null)
        {
            // With no item, neither the flight nor onEnd runs.
            if (item == null)
            {
                return;
            }

            UIInventorySlot.FlyFrom(content, startPos, () =>
            {
                var slotGroup = this.group;
                if (slotGroup != null)
                {
                    // Reassigns the group mask's softness to its current value once the flight
                    // ends.
                    slotGroup.mask?.With(x => x.softness = x.softness);
                }

                onEnd?.Invoke();
            });
        }

        static void FlyFrom(RectTransform obj, Vector3? _startPos, Action onEnd = null)
        {
            // With no start position, the content stays where it is and onEnd is not invoked.
            if (!_startPos.HasValue)
            {
                return;
            }

            // The world position is set first so that the start can be read back in anchored
            // space. The flight always ends at anchored zero.
            obj.position = _startPos.Value;

            var startPos = obj.anchoredPosition;
            var startTime = Time.unscaledTime;

            var canvas = GetOrAddCanvasForSorting(obj);

            // Height and duration both scale with distance. For example, 300 units gives a
            // parabola height of 30 and a 0.3 s flight.
            var dis = Vector3.Distance(startPos, Vector2.zero);
            const float mul = 0.001f;
            var start = dis * 0.1f;
            var dur = dis * mul;

            obj.SetUpdaterForSecondsUnscaled("Fly",
                dur,
                () =>
                {
                    var t = Time.unscaledTime - startTime;
                    obj.SetAnchoredPosition(ParabolaAnim.Parabola(startPos, Vector2.zero, start, t / dur));
                },
                () =>
                {
                    // The sorting canvas only keeps the flying content above its neighbours during
                    // the flight, so it is removed before the final snap.
                    UnityEngine.Object.DestroyImmediate(canvas);
                    obj.SetAnchoredPosition(Vector3.zero);
                    onEnd?.Invoke();
                });
        }

        /// <summary>
        /// Overrides the displayed item without touching the slot binding. Unlike SetSlot, it also
        /// rebuilds the ports.
        /// </summary>
        public void SetItem(Item item)
        {
            this._item = item;
            this.Refresh();
            this.RefreshPorts();
        }

        public void SetSlot(InventorySlot slot)
        {
            // Clears any SetItem override so the slot's own item is shown, and points the slot
            // back at this UI.
            this._item = null;
            this.slot = slot;
            if (slot != null)
            {
                slot.ui = this;
            }
            this.Refresh();
        }

        public void AnimateGainItem()
        {
            var canvas = this.GetOrAddCanvasForSorting();

            // Port connections are redrawn without connections once the inventory has finished
            // refreshing. A null inventory satisfies the wait at once.
            this.StartWaitUntil(() => inventory?.isRefreshing != true, () =>
            {
                this.RefreshPorts(false);
            });

            // The content's anchored y follows the animated value, which starts at 500 and goes to
            // 0.
            this.StartAnimateFloat(500, 0, 1, () => Time.unscaledDeltaTime, v =>
            {
                content.anchoredPosition = content.anchoredPosition.SetY(v);
            }, () =>
            {
                Util.PlaySound(SoundIds.uiInventorySwapItem);
                // When the drop finishes, the temporary sorting canvas is removed and the ports
                // are redrawn with connections shown.
                UnityEngine.Object.DestroyImmediate(canvas);

                RefreshPorts(true);
            });
        }

        public Canvas GetOrAddCanvasForSorting()
        {
            return GetOrAddCanvasForSorting(this.content);
        }

        public static Canvas GetOrAddCanvasForSorting(Transform tsm)
        {
            var canvas = tsm.GetOrAddComponent<Canvas>();
            canvas.overrideSorting = true;
            // Reuses an existing Canvas if there is one, and each call raises its order by one.
            // For example, a fresh canvas goes from 0 to 1, and a second call gives 2.
            canvas.sortingOrder = canvas.sortingOrder + 1;
            canvas.sortingLayerName = GameSortingLayers.UI;
            return canvas;
        }

        public bool allowConnectionBrightness { get; set; } = true;

        /// <summary>
        /// Dims to 40% only when the item explicitly reports that it cannot be bright; a missing
        /// item gives 1.
        /// </summary>
        float brightnessMulForConnection => allowConnectionBrightness && item?.canBrightInUI == false ? 0.4f : 1;

        /// <summary>
        /// Only in locked/undiscovered mode: true when the item is not unlocked or not discovered.
        /// A missing item gives false.
        /// </summary>
        bool isHide => allowLockedAndUndiscovered ? item?.isUnlocked == false || item?.isDiscovered == false : false;

        private void SetStarImage(UnityEngine.UI.Image image, Item item)
        {
            Sprite sprite = Util.GetSprite(item?.starIconId, false);
            Color color = Color.white;

            // Hidden when there is no sprite, or when the displayed item is hidden. isHide uses
            // the slot's displayed item even when the star belongs to the slot's self item.
            image?.SetActive(sprite != null && !isHide);

            if (!(image?.GetActiveSelf() == true))
            {
                return;
            }

            image?.SetSprite(sprite);
            image?.SetColor(color);
        }

        [Button]
        public void Refresh()
        {
            // The background sprite is replaced only when the slot's self item has a model sprite;
            // otherwise the previous sprite stays.
            Sprite sprite1 = this.slot?.selfItem?.config?.modelSprite;
            if (sprite1 != null)
            {
                this.slotBgImage?.SetSprite(sprite1);
            }

            SetStarImage(this.starImage, this.item);
            SetStarImage(this.slotStarImage, this.slot?.selfItem);

            this.RefreshSmallIcon();
            this.forgeMarkEnabled = false;

            var itemCfg = itemConfig;

            // With no config, the content is hidden and everything in the block below is skipped.
            // Text and images inside it keep their last values.
            SetActiveContent(itemCfg != null);
            if (content?.GetActiveSelf() == true)
            {
                var showName = this.item?.allowUIName == true || allowNameText || (itemCfg?.isUnknownIcon == true) || (itemCfg?.isNoImageIcon == true);

                // The config field can veto a name that the other flags would show.
                if ((bool?)itemCfg?.GetFieldValue(ConfigIds.field_disallowUIName) == true)
                {
                    showName = false;
                }
                // Activating the name text before writing it matters, because SetText ignores
                // components that are inactive in the hierarchy.
                nameText?.SetActive(showName);

                SetText(nameText, isHide ? "???" : this.item?.GetUIName(true));

                if (bgGlowImage != null && itemCfg != null)
                {
                    var typeColor = this.typeColor;
                    if (this.item?.isOutOfSacrificeRange == true)
                    {
                        // Items outside the sacrifice range get their rarity glow dimmed to 40%.
                        typeColor = typeColor.MultiplyRGB(0.4f);
                    }
                    bgGlowImage.color = typeColor;

                    var mpCostRate = this.item?.GetMpCostPercentInOwner() ?? 0;
                    // Emission stays off up to a 10% MP cost. Above that it is red scaled between
                    // 1 and 4: a rate of 0.5 gives red times 2.5.
                    this.bgGlowImageEx.emissionColor = mpCostRate <= 0.1f ? default : (Color.red * Mathf.Lerp(1.0f, 4.0f, (float)mpCostRate));
                }

                this.RefreshIconImage();

                var fri = this.item?.seal?.GetEnchantingFriendliness(this.item?.GetEquipInfo());
                var color = GetColorByFriendliness(this.typeColor, fri);

                this.bgImageEx?.SetBackFlameColor(color);
                this.bgImageEx?.SetPixelateScale(1);

                // The count is shown only above 1; a single item clears the text.
                SetText(countText, itemCount > 1 ? Util.FormatCount(itemCount, 2) : null);

                SetText(priceText, (allowPriceText && item != null && item.price != 0) ? item?.priceRichText : null);

                if (descriptionText != null)
                {
                    SetText(descriptionText, this.item?.GetDecoratedDescription());
                }

                cellPortPrefab?.SetActive(false);

                bgImage?.SetActive(AllowBgImage(itemCfg));

                slotBgImage?.SetActive(allowSlotBg);
                
                RefreshTalentProgressBar();
            }

            // The button is rebound on every Refresh so that Click and the current shortcut action
            // stay attached.
            UIButton btn = button == null ? null : UIFactory.Bind(button, getShortcutInputAction: getShortcutInputAction, listener: Click);
            if (btn)
            {
                btn.allowShortcutText = allowShortcutText;
            }
        }

        private void RefreshIconImage()
        {
            // Misty items in locked/undiscovered mode get a placeholder. Locked items get a lock
            // icon, greyed out when the config marks them as unlockable in release, and other
            // misty items get the unknown icon.
            if (allowLockedAndUndiscovered && item?.isMisty == true)
            {
                var w = item?.isUnlocked == false ? (item?.config?.isUnlockInReleaseVersion == true ? BuiltinSpriteIds.ui_lockIcon_grayout : BuiltinSpriteIds.ui_lockIcon) : BuiltinSpriteIds.ui_unknown;
                var sprite = Util.assetManager.Sprite.Get(w, true);
                this.iconImage?.image?.IfNotNull(r => UIFactory.SetIcon(r, sprite));
            }
            else if (AllowIconAnimation(itemConfig))
            {
                // Monsters and items without a config fall through to the static sprite branch;
                // everything else can show an animated model.
                this.iconImage?.image?.IfNotNull(r => UIFactory.SetModelOrIcon(r, item?.model, item?.icon));
            }
            else
            {
                this.iconImage?.image?.IfNotNull(r => UIFactory.SetIcon(r, item?.iconOrModelSprite));
            }

            this.iconImage?.With(x =>
            {
                x.transform.localScale = Vector3.one * GetIconScale(itemConfig);
            });

            RefreshIconEffects();
        }

        private void RefreshIconEffects()
        {
            if (iconImage == null)
            {
                return;
            }

            float brightness = (item?.GetUIIconBrightness() ?? 1);
            // In connection-brightness mode, the item's own UI brightness is replaced rather than
            // multiplied. Out-of-range items drop to 0.4 either way, not to 0.16.
            if (allowConnectionBrightness)
            {
                brightness = brightnessMulForConnection;
                if (item?.isOutOfSacrificeRange == true)
                {
                    brightness = 0.4f;
                }
            }
    
            iconImage.color = Color.white.MultiplyRGB(brightness);

        }

        private void RefreshTalentProgressBar()
        {
            // Refresh calls this only while content is active, which requires a config, so item is
            // non-null here. Misty items and non-talents show no bar.
            var talentMaxLv = !item.isMisty && item.isTalent ? item.maxTalentLevel : 0;
            var showProgressBar = talentMaxLv > 0;
            this.progressBar?.SetActive(showProgressBar);
            if (!showProgressBar)
            {
                return;
            }

            this.progressBar?.SetProgress((int)item.talentLevel, talentMaxLv);
        }

        static float GetIconScale(ConfigAccessor itemCfg)
        {
            // Seals and monsters draw their icons at 1.5 times scale; every other type draws at 1.
            if (itemCfg?.IsType(ConfigIds.type_Seal) == true)
            {
                return 1.5f;
            }

            if (itemCfg?.IsType(ConfigIds.type_Monster) == true)
            {
                return 1.5f;
            }

            return 1;
        }

        static bool AllowBgImage(ConfigAccessor itemCfg)
        {
            // Slot, seal and monster configs are drawn without the framed background image.
            if (itemCfg == null)
            {
                return false;
            }

            if (itemCfg.IsType(ConfigIds.type_InventorySlot))
            {
                return false;
            }

            if (itemCfg.IsType(ConfigIds.type_Seal))
            {
                return false;
            }

            if (itemCfg.IsType(ConfigIds.type_Monster))
            {
                return false;
            }

            return true;
        }

        static bool AllowIconAnimation(ConfigAccessor itemCfg)
        {
            if (itemCfg == null)
            {
                return false;
            }

            if (itemCfg.IsType(ConfigIds.type_Monster))
            {
                return false;
            }

            return true;
        }

        static Color GetColorByFriendliness(Color baseColor, int? fri)
        {
            // Positive friendliness brightens by 1.8 times, negative tints toward the theme red,
            // and zero dims to 0.9. Null gives clear, because every comparison with null is false.
            return fri > 0 ? (baseColor * 1.8f) : (fri < 0 ? (baseColor * ThemeColors.red) : (fri == 0 ? baseColor * 0.9f : Color.clear));
        }

        TMP_Text SetText(TMP_Text comp, string str)
        {
            if (comp == null)
            {
                return null;
            }
            // Writes only to active components and only when the text changes, so text assigned
            // while inactive is dropped until the next Refresh.
            if (comp.gameObject.activeInHierarchy && comp.text != str)
            {
                comp.text = str;
            }
            return comp;
        }

        /// <summary>
        /// Falls back to the colour of rarity index 0, then to white, when the item or its rarity
        /// has none.
        /// </summary>
        Color typeColor => this.item?.rarityConfig?.rarityColor ?? Util.GetRarityByIndex(0)?.rarityColor ?? Color.white;


        /// <summary>
        /// Maps each open port direction to its image. It is rebuilt by RefreshPorts whenever ports
        /// are shown, and used by the outline and reset calls.
        /// </summary>
        public Dictionary<Vector3Int, UIImageEx> uiCellPorts { get; private set; } = new Dictionary<Vector3Int, UIImageEx>();

        public void ClearPortsEffects()
        {
            this.uiCellPorts.Foreach((kv) =>
            {
                kv.Value.ResetMaterial();
            });
        }

        public void SetPortOutline(Vector3Int dir, float width, Color? color = default)
        {
            Color c = color ?? Color.white;
            // The outline is dimmed by the same connection factor as the icon. Directions without
            // a port image are ignored.
            c *= brightnessMulForConnection;
            this.uiCellPorts?.TryGetValue(dir)?.SetOutline(width, c);
        }

        public void ClearIconEffects()
        {
            iconImage?.ResetMaterial();
            // Reapplies the brightness tint after the material reset.
            RefreshIconEffects();
        }

        public void SetIconOutline(float width, Color? color = default)
        {
            Color c = color ?? Color.white;
            c *= brightnessMulForConnection;
            iconImage?.SetOutline(width, c);
        }

        public void SetIconBrightness(float v)
        {
            iconImage?.SetBrightness(v);
        }

        public void SetIconBurning(bool value)
        {
            iconImage?.SetBurning(value);
        }

        public void SetResonanceActive(bool v)
        {
            smallIconImage?.SetActive(v);

            if (v)
            {
                // The icon is recomputed when the icon is switched on; misty items get no sprite.
                RefreshSmallIcon();
            }
        }

        private void RefreshSmallIcon()
        {
            var fir = item?.resonanceConfig;
            Sprite sprite = item?.isMisty == true ? null : fir?.icon;
            this.smallIconImage?.SetSprite(sprite);
        }

        public void SetReferenceIcon(Sprite sprite)
        {
            if (referenceIcon == null)
            {
                return;
            }
            referenceIcon.SetSprite(sprite);
            // A null sprite both clears the reference icon and hides it.
            referenceIcon.SetActive(sprite != null);
        }

        public bool allowPortConnection { get; set; }

        /// <summary>
        /// The prefab's original size, captured on the first layout and reused for every port. Once
        /// ports are laid out, the prefab's own size can no longer be trusted.
        /// </summary>
        Vector2? cellPortSizeDelta;

        public void RefreshPorts()
        {
            RefreshPorts(this.allowPortConnection);
        }

        public void RefreshPorts(bool allowPortConnection)
        {
            if (cellPortPrefab == null)
            {
                return;
            }

            var showPorts = item?.allowPorts == true;
            // Monsters that are not owned by the player never show ports.
            if (item?.IsType(ConfigIds.type_Monster) == true && item.isOwnedByPlayer == false)
            {
                showPorts = false;
            }

            if (item == null || showPorts == false)
            {
                var grp = this.cellPortGroup;
                if (grp == null)
                {
                    return;
                }

                var children = grp.GetChildren();
                if (children == null)
                {
                    return;
                }

                // Hides every child of the port group, including the prefab, instead of destroying
                // them.
                children.Foreach(x => x.SetActive(false));

                return;
            }

            uiCellPorts?.Clear();

            var sz = cellPortSizeDelta ?? (cellPortSizeDelta = cellPortPrefab.rectTransform.sizeDelta);

            // Only open directions get a port element, in the order of Item.allPortDirections.
            var dirs = Item.allPortDirections.Where(d => item?.GetPortClosed(d) == false).ToArray();

            this.cellPortPrefab.RefreshElements(dirs.Length, this.cellPortGroup, (e, i) =>
            {
                var d = dirs[i];
                // Neighbour cell in the port's direction; with no coord set this is relative to
                // the origin.
                var c = coord.GetValueOrDefault() + d;
                var targetUI = group?.GetUISlot(c);

                // Rotates the port to point along d; for example (0,1,0) gives 90°. Ports pointing
                // left (180°) are flipped on y so the sprite is not drawn upside down.
                var angle = Vector2.SignedAngle(Vector2.right, d.ToVector2());
                e.transform.localRotation = Quaternion.Euler(0, 0, angle);
                e.transform.localScale = new Vector3(1, Vector3.Dot(e.transform.right, Vector2.right) > 0 ? 1 : -1, 1);

                e.rectTransform.SetAnchorToStretchAll(sz.Value);

                e.color = this.typeColor;

                var by = e.GetComponent<SpriteAnimator>();
                var closed = item?.GetPortClosed(d) == true;

                // 是否有相连
                var connected = allowPortConnection && item?.connectedDirection == d;

                // 影响亮度计算
                var effiMul = item?.GetPortEfficiency(d) ?? 1;
                var bright = 1f;
                if (connected)
                {
                    var effiMul2 = targetUI?.item?.GetPortEfficiency(-d);
                    // A connected port uses the average of both ends' efficiencies, with a missing
                    // neighbour counting as 1. For example, 1.5 and 1 give 1.25.
                    bright = (effiMul + effiMul2.GetValueOrDefault(1)) * 0.5f;
                }
                else
                {
                    if (effiMul != 1)
                    {
                        bright = effiMul;
                    }
                }
                if (allowConnectionBrightness)
                {
                    bright *= brightnessMulForConnection;
                }
                if (item?.isOutOfSacrificeRange == true)
                {
                    bright *= 0.4f;
                }

                // Brightness is quantised to three levels: above 1 becomes 1.75, below 1 becomes
                // 0.5, and exactly 1 stays 1.
                bright = bright > 1 ? 1.75f : (bright < 1 ? 0.5f : 1);

                e.SetBrightness(bright);

                // 元素色
                var fri = item?.seal?.GetEnchantingFriendliness(item?.GetEquipInfo());
                var color = GetColorByFriendliness(e.color, fri);

                // The back flame shows only on connected ports listed as active seal ports.
                color = item?.activeSealPorts?.Contains(d) == true && connected ? color : Color.clear;

                e.SetBackFlameColor(color);

                var str = "unconnected";
                if (closed == true)
                {
                    str = "closed";
                }
                if (connected)
                {
                    // Two-way when the neighbour's connection points back along -d.
                    str = targetUI?.item?.connectedDirection == -d ? "connected_twoway" : "connected";

                    // The neighbour sits one step away for adjacent cells. Diagonal (about 1.41)
                    // or longer links exceed 1.1 and get the long variant.
                    if (Vector3.Distance(coord.Value, c) > 1.1f)
                    {
                        str += "_long";
                    }
                }
                by.Playback(str);

                this.uiCellPorts[d] = e;
            });
        }

        public void Click()
        {
            // The item's own handler runs before the slot's handler, and the click sound plays
            // after both.
            this.item?.onClick?.Invoke();
            this.onClick?.Invoke();
            Util.PlaySound(SoundIds.uiClick);
        }

        #region Drag

        public void OnPointerUp(PointerEventData eventData)
        {
            // The drag and pointer handlers only forward to the assigned delegates. The drag
            // behaviour itself is supplied by whoever sets them.
            onPointerUp?.Invoke(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this.onPointerDown?.Invoke(eventData);
        }

        public void OnDrop(PointerEventData eventData)
        {
            this.onDrop?.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            this.onDrag?.Invoke(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            this.onBeginDrag?.Invoke(eventData);
        }

        #endregion

        public void OnSelect(BaseEventData eventData)
        {
            this.onHighlight?.Invoke();
        }

        public override string ToString()
        {
            // Formats as the coordinate in brackets followed by the item; a null coord gives empty
            // brackets.
            return $"[{coord}]{item}";
        }

        void OnDrawGizmos()
        {
        }
    }

}
