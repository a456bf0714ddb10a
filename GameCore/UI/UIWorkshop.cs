/*
 * Builds the mod workshop window: a top bar with three tab buttons and a close button, and a
 * content area holding one panel per tab. The three tab objects are created once, but each Refresh
 * call throws away and rebuilds the whole layout, then binds those tab objects to the new panels.
 * A version counter lets the tabs tell whether the layout they were bound to is still current.
 * Closing checks for downloads in progress first, then offers to reload the app.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore {
	
	public class UIWorkshop : UIGenericWindow {
		private int selectedTab;
		/// <summary>
		/// Incremented on every Refresh; closures capture the value from their own build so they
		/// can detect that a newer build has replaced them.
		/// </summary>
		private int refreshVersion;
		private readonly UIWorkshopOnlineTab onlineTab = new UIWorkshopOnlineTab();
		private readonly UIWorkshopSubscribedTab subscribedTab = new UIWorkshopSubscribedTab();
		private readonly UIWorkshopUserModsTab userModsTab = new UIWorkshopUserModsTab();

		protected override void Awake() {
			base.Awake();
			size = new Vector2(100f, 100f);
			panel.SetAnchorToStretchAll();
			Refresh();
		}

		

		/// <summary>
		/// Uses ui_noImage, and falls back to ui_dot only when the first lookup returns null.
		/// </summary>
		private Sprite GetOnlineModFallbackIcon() {
			return
				Util.assetManager.Sprite.Get(BuiltinSpriteIds.ui_noImage)
				?? Util.assetManager.Sprite.Get(BuiltinSpriteIds.ui_dot);
		}

		private void Refresh() {
			// For example, the Refresh from Awake captures 1; if a tab later calls Refresh, the
			// counter becomes 2 and the old build's IsRefreshInvalid reports true.
			int currentVersion = ++refreshVersion;
			SetChildren(
				UIFactory.VerticalLayoutGroup().With(root => {
					root.childControlWidth = true;
					root.childForceExpandWidth = true;
					root.childControlHeight = true;
					root.childForceExpandHeight = false;
					// Also invalid once this component or its GameObject has been destroyed, using
					// Unity's overloaded null check.
					bool IsRefreshInvalid() {
						return currentVersion != refreshVersion
							|| this == null
							|| this.gameObject == null;
					}
					var topBar = UIFactory.HorizontalLayoutGroup().SetupHorizontalLayoutGroup(
						spacing: 8f,
						padding: new RectOffset(10, 10, 8, 4),
						childAlignment: TextAnchor.MiddleLeft,
						childForceExpandWidth: false,
						childForceExpandHeight: false,
						childControlWidth: true,
						childControlHeight: true
					).AddToParent(root.transform);
					var tabGroup = UIFactory.HorizontalLayoutGroup().SetupHorizontalLayoutGroup(
						spacing: 10f,
						padding: new RectOffset(0, 0, 0, 0),
						childAlignment: TextAnchor.MiddleLeft,
						childForceExpandWidth: false,
						childForceExpandHeight: false,
						childControlWidth: true,
						childControlHeight: true
					).AddToParent(topBar.transform);
					// Sits between the tab group and the close button, so the button ends up at
					// the far end of the bar.
					UIUtil.CreateFlexibleSpacer().transform.SetParentAndResetTransform(topBar.transform);
					UIFactory.Button(
						BuiltinSpriteIds.ui_closeButtonIcon.AddRichTagSpriteName(),
						getShortcutInputAction: () => Util.inputManager.uiCancelAction,
						action: () => {
							// Collects subscribed mods that are downloading or waiting to
							// download, skipping id 0 and counting each id once even if it appears
							// twice.
							var unsubscribingModIds = WorkshopUtil.GetSubscribedMods()
								.Where(x => x.publishedId != 0UL)
								.Where(x => x.isDownloading || x.isDownloadPending)
								.Select(x => x.publishedId)
								.Distinct()
								.ToArray();
							// While any download is active, the window only closes if the user
							// chooses the second option; the first option leaves it open.
							if (unsubscribingModIds.Length > 0) {
								Util.OpenUIMessageBox(
									LocalizationUtil.Localize("订阅的MOD正在下载中（{0}个）").TryFormat(unsubscribingModIds.Length),
									(LocalizationUtil.Localize("继续等待"), () => {
										// nothing to do, continue waiting.
									}),
									(LocalizationUtil.Localize("强制关闭"), () => {
										CloseWithAnimation();
									})
								);
							} else {
								Util.OpenUIMessageBox(
									LocalizationUtil.Localize("是否重新加载使MOD生效?"),
									() => {
										AppEntry.ReloadApp();
									},
									() => {
										// nothing to do, user cancelled.
									}
								);
								// Closes the window right after opening the reload prompt, without
								// waiting for the user's answer.
								CloseWithAnimation();
							}
						}
					).With(b => {
						b.transform.SetParentAndResetTransform(topBar.transform);
						b.SetupLayoutElement(
							preferredWidth: 64f,
							preferredHeight: 64f,
							minWidth: 64f,
							minHeight: 64f,
							flexibleWidth: 0f
						);
						var layoutGroup = b.GetComponent<HorizontalLayoutGroup>();
						// Buttons without a horizontal layout keep their default padding.
						if (layoutGroup is null) return;
						layoutGroup.With(hlg => {
							// RectOffset is a reference type, so zeroing these fields changes the
							// group's padding in place.
							RectOffset padding = hlg.padding;
							padding.left = padding.right = 0;
							padding.top = padding.bottom = 0;
						});
					});
					var tabContentRoot = UIFactory.RectTransform();
					tabContentRoot.SetLayoutFlex(flexibleWidth: 1, flexibleHeight: 1);
					tabContentRoot.GetOrAddComponent<VerticalLayoutGroup>().With(v => {
						v.childControlWidth = true;
						v.childForceExpandWidth = true;
						v.childControlHeight = true;
						v.childForceExpandHeight = true;
					});
					tabContentRoot.transform.SetParentAndResetTransform(root.transform);
					var tabNames = new[] {
						LocalizationUtil.Localize("在线MOD"),
						LocalizationUtil.Localize("订阅的MOD"),
						LocalizationUtil.Localize("自制MOD"),
					};
					// One panel per tab name, in the same order: index 0 online, 1 subscribed, 2
					// user mods.
					var tabRoots = tabNames.Select(_ => CreateTabRoot()).ToArray();
					var onlineRoot = tabRoots[0];
					var subscribedRoot = tabRoots[1];
					var userModRoot = tabRoots[2];
					// Declared before assignment because the UpdateVisuals local function reads
					// it; it is filled before UpdateVisuals first runs.
					UIButton[] tabButtons = null;
					tabButtons = tabNames.Select((text, i) =>
						CreateTab(i, text, () => {
							SetTab(i);
						})
					).ToArray();

					onlineTab.Bind(
						root.transform,
						onlineRoot,
						GetOnlineModFallbackIcon,
						IsRefreshInvalid,
						Refresh
					);
					subscribedTab.Bind(
						subscribedRoot,
						GetOnlineModFallbackIcon,
						IsRefreshInvalid,
						Refresh
					);
					userModsTab.Bind(
						userModRoot,
						GetOnlineModFallbackIcon,
						IsRefreshInvalid,
						Refresh
					);

					// selectedTab is a field and survives rebuilds, so a Refresh keeps the same
					// tab open.
					UpdateVisuals();

					UIButton CreateTab(int index, string text, Action onClick) {
						var tabButton = UIFactory.Button(text, onClick);
						tabButton.SetButtonWidth(180f);
						tabButton.transform.SetParentAndResetTransform(tabGroup.transform);
						// Only the first two tabs get keyboard shortcuts; the third has none.
						if (index == 0) {
							tabButton.getShortcutInputAction = () => Util.inputManager.func3Action;
						} else if (index == 1) {
							tabButton.getShortcutInputAction = () => Util.inputManager.func4Action;
						}
						return tabButton;
					}

					VerticalLayoutGroup CreateTabRoot() {
						VerticalLayoutGroup tabRoot = UIFactory.VerticalLayoutGroup()
							.SetupVerticalLayoutGroup(
								spacing: 8f,
								padding: new RectOffset(10, 10, 6, 0),
								childAlignment: TextAnchor.UpperLeft,
								childControlWidth: true,
								childForceExpandWidth: true,
								childControlHeight: true,
								childForceExpandHeight: false
							);
						tabRoot.SetLayoutFlex(flexibleHeight: 1);
						tabRoot.transform.SetParentAndResetTransform(tabContentRoot.transform);
						return tabRoot;
					}

					void UpdateVisuals() {
						for (int i = 0; i < tabRoots.Length; i++) {
							tabRoots[i].gameObject.SetActive(selectedTab == i);
						}
						// The online tab's page bar is shown only while that tab is selected.
						onlineTab.SetPageBarVisible(selectedTab == 0);
						for (int i = 0; i < tabButtons.Length; i++) {
							// The selected tab's button is disabled, so the button of the open tab
							// cannot be clicked.
							tabButtons[i].interactable = selectedTab != i;
						}
					}

					void SetTab(int tabIndex) {
						selectedTab = tabIndex;
						UpdateVisuals();
					}
				})
			);
		}
	} 
} 
