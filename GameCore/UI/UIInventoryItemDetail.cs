/*
 * Fills one item-detail panel from an Item. SetItem clears the old contents, then shows either a
 * masked "misty" view or the full view with title, rarity and stars, description and story. Both
 * views rebuild the field list and the menu button rows. Child widgets are found by name through
 * accessors that keep each result in a private field, so the prefab must contain those named
 * children. Clicking a field opens a shared detail panel beside it; the full-screen close button,
 * the UI cancel action or any overlay opening hides it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIInventoryItemDetailSection : AgsBehaviour
    {
        /// <summary>
        /// Each accessor passes its matching private field by ref, so the lookup result can be kept
        /// there. Nested ones like iconImage search under their parent accessor, not under this
        /// object.
        /// </summary>
        public RectTransform title
        {
            get
            {
                return this.FindChild(ref this._title, "title");
            }
        }
        public Image iconImage
        {
            get
            {
                return this.title.FindChild(ref this._iconImage, "iconImage");
            }
        }
        public TMP_Text titleText
        {
            get
            {
                return this.title.FindChild(ref this._titleText, "titleText");
            }
        }
        /// <summary>
        /// Uses ?. on title, so this yields null rather than throwing when no title child exists.
        /// </summary>
        public LayoutElement titleLayoutElement => this.title?.GetComponent(ref this._titleLayoutElement);
        public TMP_Text descriptionText
        {
            get
            {
                return this.FindChild(ref this._descriptionText, "descriptionText");
            }
        }
        public LayoutElement descriptionTextLayoutElement
        {
            get
            {
                return this.descriptionText.GetComponent(ref this._descriptionTextLayoutElement);
            }
        }
        public TMP_Text storyText
        {
            get
            {
                return this.FindChild(ref this._storyText, "storyText");
            }
        }
        public RectTransform fieldInfoGroup
        {
            get
            {
                return this.FindChild(ref this._fieldInfoGroup, "fieldInfoGroup");
            }
        }
        public LayoutElement fieldInfoGroupLayoutElement
        {
            get
            {
                return this.fieldInfoGroup.GetComponent(ref this._fieldInfoGroupLayoutElement);
            }
        }
        /// <summary>
        /// Template entry that RefreshFieldGroup passes to UIUtility.RefreshElements for each
        /// equipped field.
        /// </summary>
        public UIInventoryItemDetailSectionFieldInfo fieldInfo
        {
            get
            {
                return this.fieldInfoGroup.FindChildOrAddComponent(ref this._fieldInfo, "fieldInfo");
            }
        }
        /// <summary>
        /// Set when a field's detail panel opens. The close action reads it to hand selection back
        /// to that field.
        /// </summary>
        public UIInventoryItemDetailSectionFieldInfo lastShowDetailUIFieldInfo { get; private set; }
        public RectTransform fieldDetailPanel
        {
            get
            {
                return this.FindChild(ref this._fieldDetailPanel, "fieldDetailPanel");
            }
        }
        public TMP_Text fieldDetailText
        {
            get
            {
                return this.fieldDetailPanel.FindChild(ref this._fieldDetailText, "fieldDetailText");
            }
        }
        public Button closeFieldDetailPanelButton
        {
            get
            {
                return this.fieldDetailPanel.FindChild(ref this._closeFieldDetailPanelButton, "closeFieldDetailPanelButton");
            }
        }
        public RectTransform buttonGroup
        {
            get
            {
                return this.FindChild(ref this._buttonGroup, "buttonGroup");
            }
        }
        /// <summary>
        /// Template for one row of menu buttons. buttonPrefab inside it is the per-option template.
        /// </summary>
        public RectTransform buttonRowPrefab
        {
            get
            {
                return this.buttonGroup.FindChild(ref this._buttonRowPrefab, "buttonRowPrefab");
            }
        }
        /// <summary>
        /// Raised after a field's detail panel is positioned and shown, with the clicked field
        /// entry.
        /// </summary>
        public readonly AgsAction<UIInventoryItemDetailSectionFieldInfo> onShowFieldDetail = new AgsAction<UIInventoryItemDetailSectionFieldInfo>();
        public Button buttonPrefab
        {
            get
            {
                return this.buttonRowPrefab.FindChild(ref this._buttonPrefab, "buttonPrefab");
            }
        }
        private RectTransform _title;
        private Image _iconImage;
        private TMP_Text _titleText;
        private LayoutElement _titleLayoutElement;
        private TMP_Text _descriptionText;
        private LayoutElement _descriptionTextLayoutElement;
        private TMP_Text _storyText;
        private RectTransform _fieldInfoGroup;
        private LayoutElement _fieldInfoGroupLayoutElement;
        private UIInventoryItemDetailSectionFieldInfo _fieldInfo;
        private RectTransform _fieldDetailPanel;
        private TMP_Text _fieldDetailText;
        private Button _closeFieldDetailPanelButton;
        private RectTransform _buttonGroup;
        private RectTransform _buttonRowPrefab;
        private Button _buttonPrefab;

        [ShowMembersInInspector]
        public Item item { get; set; }

        public int index { get; set; }

        public bool allowMisty { get; set; }
        /// <summary>
        /// When true, the story line stays hidden and the field group gets no flexible height.
        /// </summary>
        public bool isMinimal { get; set; } = false;
        /// <summary>
        /// Lets the first field entry carry an input shortcut; see the binding in
        /// RefreshFieldGroup.
        /// </summary>
        public bool allowShortcutSelect { get; set; }
        /// <summary>
        /// Supplies the menu options for the current item. If it is null or returns nothing, the
        /// button group is hidden.
        /// </summary>
        public Func<Item, List<MenuOption>> getMenuOptions { get; set; }
        private void Awake()
        {
            // A 9999 by 9999 size makes the close button a catch-all click area around the detail
            // panel.
            this.closeFieldDetailPanelButton.transform.As<RectTransform>().SetSizeDelta(sizeX: 9999, sizeY: 9999);
            UIFactory.Bind(this.closeFieldDetailPanelButton, null, Util.inputManager.uiCancelAction, () =>
            {
                this.fieldDetailPanel.Hide();
                // Returns UI selection to the field entry whose detail was last opened.
                Util.uiRoot.SetNextAutoSelect(this.lastShowDetailUIFieldInfo.button);
            });
            // Any overlay opening hides the field detail panel so it does not stay over the
            // overlay.
            this.ListenEvent(UIOverlay.onOpenAnyOverlay, () => { this.fieldDetailPanel?.SetActive(false); });
        }

        /// <summary>
        /// Empties the texts and hides both the field group and the detail panel. Only the
        /// non-misty path of SetItem re-activates the field group.
        /// </summary>
        public void Clear()
        {
            var icon = this.iconImage;
            icon?.SetIconFromConfig(null);
            this.titleText?.SetText("", true);
            this.descriptionText?.SetText("", true);
            this.storyText?.SetText("", true);
            this.fieldInfoGroup.SetActive(false);
            this.fieldDetailPanel.SetActive(false);
        }

        private bool connected => this.item?.isOwnedByPlayer == true ? this.item.IsConnectedToRoot() : true;

        /// <summary>
        /// Misty view: the title is masked and the description gets a clickable link listener,
        /// where link id "storePage" opens the store page.
        /// </summary>
        private void SetItemAsMisty(Item item)
        {
            this.titleText?.SetText("???", true);
            string description = item.GetMistyDescription();
            this.descriptionText.SetText(description, true);
            this.descriptionText.raycastTarget = true;
            this.descriptionText.GetOrAddComponent<TMP_ClickLinkListener>().SetListener("listen", (linkId) =>
            {
                if (linkId == "storePage")
                {
                    Singleton<AgsSteamManager>.Instance.OpenUrlToStore();
                }
            });
            // fieldInfoGroup stays inactive from Clear here, so RefreshFieldGroup gives the
            // description all spare height when it has text.
            this.RefreshFieldGroup();
            this.RefreshButtonGroup();
        }

        /// <summary>
        /// The item is stored before Clear, because the refresh helpers read this.item. A null item
        /// or config leaves the panel cleared.
        /// </summary>
        public void SetItem(Item item)
        {
            this.item = item;
            this.Clear();
            if (item?.config == null)
            {
                return;
            }
            if (this.allowMisty && item.isMisty)
            {
                this.SetItemAsMisty(item);
                return;
            }
            var icon = this.iconImage;
            icon?.SetIconFromConfig(item?.config);
            // The type string is appended without a line break, so the rarity and star text
            // follows it on the same line. Example: "Name\nType" + "<colored Rare> ★(2/5)" +
            // newline.
            StringBuilder nameSb = new StringBuilder();
            nameSb.AppendLine(item.GetUIName(false));
            nameSb.Append(item.GetTypeUIString(true));
            StringBuilder rarityParts = new StringBuilder();
            // Common rarity and a missing rarity id add no rarity text.
            if (item.rarityId != null && item.rarityId != ConfigIds.rarity_Common)
            {
                var color = ThemeColors.Get(item.rarityId);
                rarityParts.Append(item.rarityConfig?.finalDisplayName?.AddRichTagColor(color));
            }
            // The space separates rarity from stars only when rarity text was added.
            if (rarityParts.Length != 0)
            {
                rarityParts.Append(" ");
            }
            if (item.starIconRichText != null)
            {
                rarityParts.Append($"{item.starIconRichText}({item.star}/{item.maxStar})");
            }
            if (rarityParts?.Length > 0)
            {
                nameSb.AppendLine(rarityParts.ToString());
            }
            this.titleText?.SetText(nameSb.ToString(), true);
            string description = item.GetDecoratedDescription();
            // An empty description leaves the blank text set by Clear.
            if (description != null && description.IsNotNullOrEmpty())
            {
                this.descriptionText.SetText(description, true);
            }
            this.fieldInfoGroup.SetActive(true);
            this.RefreshFieldGroup();
            this.RefreshButtonGroup();

            string story = item?.config?.story?.Localize();
            if (item != null)
            {
                if (item.config?.storyTeller != null)
                {
                    // With a teller, the story becomes "\"story\"——teller", both localized.
                    story = "\"" + story + "\"——" + item?.config?.storyTeller?.Localize();
                }
            }
            // Story is rendered italic in white at 40% alpha. Literal "\n" sequences become real
            // line breaks just below.
            story = story?.AddRichTagItalic().AddRichTagColor(ThemeColors.white.SetA(0.4f));
            this.storyText.SetActive(story.IsNotNullOrEmpty() && !this.isMinimal).SetText(story?.Replace("\\n", "\n"), true);
        }

        private void RefreshFieldGroup()
        {
            // Creates one entry per equipped field info, using fieldInfo as the template.
            var fields = this.item.GetEquippedFieldUIInfos();
            UIUtility.RefreshElements
            (
                this.fieldInfo,
                fields?.Count ?? 0,
                this.fieldInfoGroup,
                    (x, i) =>
                {
                    var field = fields[i];
                    string displayName = field.finalFieldText;
                    // Shortcut: only entry 0 gets one, and only with allowShortcutSelect. It is
                    // selectAction until that entry is selected, then uiSubmitAction.
                    var button = UIFactory.Bind(x.button, displayName,
                        () =>
                            i == 0 && this.allowShortcutSelect
                                ? Util.uiSelectedGameObject != x.gameObject
                                    ? Util.inputManager.selectAction
                                    : Util.inputManager.uiSubmitAction
                                : null,
                        () =>
                        {
                            // Fields without a detail-text callback do nothing on click.
                            if (field.getDetailText == null)
                            {
                                return;
                            }
                            var selfRectTransform = x.transform as RectTransform;
                            // Places the panel left of the entry by 40% of the entry's actual
                            // width.
                            this.fieldDetailPanel.position = selfRectTransform.position + Vector3.left * selfRectTransform.GetActualRect().size.x * 0.4f;
                            string text = field.getDetailText?.Invoke()?.Trim();
                            // Empty or whitespace-only detail text falls back to a localized
                            // placeholder.
                            this.fieldDetailText.SetText(text.IsNullOrEmpty() ? "无说明".Localize() : text, true);
                            this.fieldDetailPanel.Show();
                            // Waits until layout has sized the panel. If its bottom is below the
                            // canvas, it is lifted by the gap, e.g. canvas yMin 0 and panel yMin
                            // −120 moves it up 120.
                            this.StartWaitForEndOfFrame(() =>
                            {
                                var canvasRect = this.GetComponentInParent<Canvas>().GetRectTransform().GetActualRect();
                                var detailPanelRect = this.fieldDetailPanel.GetActualRect();
                                if (detailPanelRect.yMin < canvasRect.yMin)
                                {
                                    this.fieldDetailPanel.position += Vector3.up * (canvasRect.yMin - detailPanelRect.yMin);
                                }
                            });
                            x.info = field;
                            // Focus goes to the close button so cancel and submit close the panel.
                            Util.uiRoot.SetNextAutoSelect(this.closeFieldDetailPanelButton);
                            this.lastShowDetailUIFieldInfo = x;
                            this.onShowFieldDetail?.Invoke(x);
                        });
                    button.shortcutTextAnchorOffset = new Vector2(35, -5);
                    button.shortcutIsSelectOnly = true;
                    if (button.text != null)
                    {
                        // Fields that are not enabled are drawn at half alpha.
                        button.text.alpha = field.enabled ? 1 : 0.5f;
                    }
                });
            var descriptionTextLayoutElement = this.descriptionTextLayoutElement;
            // The description gets the spare height (99999) only when no fields are shown and it
            // has text. Otherwise its flexible height is 0.
            if (fields.IsNullOrEmpty() || this.fieldInfoGroup.GetActiveSelf() == false)
            {
                if (this.descriptionText?.text?.IsNotNullOrEmpty() == true)
                {
                    descriptionTextLayoutElement.flexibleHeight = 99999;
                }
                else
                {
                    descriptionTextLayoutElement.flexibleHeight = 0;
                }
            }
            else
            {
                descriptionTextLayoutElement.flexibleHeight = 0;
            }
            // Outside minimal mode the field group claims the spare height instead.
            this.fieldInfoGroupLayoutElement.flexibleHeight = isMinimal? 0: 99999;
        }

        /// <summary>
        /// Builds button rows from the current item's menu options. Each row is filled through a
        /// nested RefreshElements call.
        /// </summary>
        private void RefreshButtonGroup()
        {
            List<List<MenuOption>> rows = null;
            var menuOptions = this.getMenuOptions?.Invoke(this.item);
            (this.buttonGroup).SetActive(menuOptions?.Count > 0);
            if (menuOptions?.Count > 0)
            {
                // Options without checkActive count as active. GroupBy keeps the original order
                // inside a row, so rowOrder values 1,0,1 for A,B,C give rows [B] and [A,C].
                rows = menuOptions
                    .Where(x => x.checkActive?.Invoke() ?? true)
                    .GroupBy(x => x.rowOrder)
                    .OrderBy(x => x.Key)
                    .Select(x => x.ToList())
                    .ToList();
                UIUtility.RefreshElements(buttonRowPrefab, rows.Count, this.buttonGroup,
                    (x, rowIndex) =>
                    {
                        var row = rows[rowIndex];
                        UIUtility.RefreshElements(this.buttonPrefab, row.Count, x,
                            (y, colIndex) =>
                            {
                                var option = row[colIndex];
                                var button = UIFactory.Bind(y, option.text, option.getShortcut, option.action);
                                button.navigation = option.navigation;
                                button.checkInteractable = option.checkInteractable;
                                // initButton runs last, so it can override the navigation and
                                // interactable check set just before.
                                option.initButton?.Invoke(button);
                            });
                    });
            }
        }
    }

}
