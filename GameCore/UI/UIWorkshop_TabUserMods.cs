/*
 * Builds the tab for locally created mods: a card list, a detail panel, four action buttons and a
 * button that creates a mod folder. Bind loads the local mod infos once, sorts them by the asset
 * manager's saved order and passes them to UIWorkshopUtil.RefreshCards. The callbacks it passes
 * read and write selectedUserModKey and call Apply. Apply redraws the detail panel for the
 * selected mod and rewires the button listeners each time it runs. Actions that change mods, their
 * order or their publish state call refreshAll instead of updating the view directly.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
	public class UIWorkshopUserModsTab
	{
		/// <summary>
		/// Stored on the instance so that a rebuilt tab keeps its selection. It holds a GetModKey
		/// value, not a mod id.
		/// </summary>
		private ulong selectedUserModKey;

		public void Bind(VerticalLayoutGroup userModsRoot, Func<Sprite> getFallbackIcon, Func<bool> isStale, Action refreshAll)
		{
			var view = UIWorkshopUtil.BuildView(userModsRoot, getFallbackIcon);
			var enableButton = UIWorkshopUtil.CreateActionButton(view, "启用".Localize(), 100f);
			var openFolderButton = UIWorkshopUtil.CreateActionButton(view, "打开文件夹".Localize(), 140f);
			var uploadButton = UIWorkshopUtil.CreateActionButton(view, "上传".Localize(), 100f);
			var openWebButton = UIWorkshopUtil.CreateActionButton(view, "打开网站".Localize(), 120f);
			var startButton = UIFactory.Button("开始制作MOD".Localize(), () =>
			{
				Util.assetManager.TryCreateUserModFolderAndOpen();
				refreshAll?.Invoke();
			}).With(b => b.SetButtonWidth(200));
			UIFactory.HorizontalLayoutGroup(startButton, UIUtil.CreateFlexibleSpacer(1f, 0)).SetupHorizontalLayoutGroup(0, new(10, 10, 0, 0), TextAnchor.MiddleCenter, true, false, true, false).transform.SetParentAndResetTransform(userModsRoot.transform);


			var mods = Util.assetManager.LoadLocalModInfos()?.Where(x => x != null)?.ToArray() ?? Array.Empty<ModInfo>();
			var orderIds = Util.assetManager.orderedModIds;
			Util.assetManager.EnsureOrderedModIds(mods.Select(x => x?.id), save: true);
			// Mods listed in orderIds come first, in their order there, and the rest follow sorted
			// by id: with orderIds [b, a] and mods a, b, c, the result is b, a, c.
			ModInfo[] GetOrderedMods()
			{
				return mods
					.OrderBy(x =>
					{
						int idx = orderIds.IndexOf(x.id);
						return idx >= 0 ? idx : int.MaxValue;
					})
					.ThenBy(x => x.id)
					.ToArray();
			}

			var orderedMods = GetOrderedMods();
			// Falls back to the first displayed mod when the remembered key matches none of the
			// loaded mods.
			if(orderedMods.Length > 0 && !orderedMods.Any(x => GetModKey(x) == selectedUserModKey))
			{
				selectedUserModKey = GetModKey(orderedMods[0]);
			}

			UIWorkshopUtil.RefreshCards(view,
				orderedMods,
				mod => GetModKey(mod),
				mod => mod.name.IsNotNullOrEmpty() ? mod.name : mod.id,
				_ => null,
				() => selectedUserModKey,
				x => selectedUserModKey = x,
				Apply,
				getFallbackIcon,
				isStale,
				onIconResolved: null,
				mod => Util.assetManager.GetModEnabled(mod.id),
				null,
				(modId, offset) =>
				{
					// Recomputes the order at the moment of the call, and the view is refreshed
					// only when MoveOrderedModId reports a move.
					ModInfo[] currentMods = GetOrderedMods();
					var target = currentMods.FirstOrDefault(x => GetModKey(x) == modId);
					if(target == null || target.id.IsNullOrEmpty())
						return;

					string[] currentIds = currentMods.Select(x => x.id).Where(x => x.IsNotNullOrEmpty()).ToArray();
					if(!Util.assetManager.MoveOrderedModId(target.id, offset, currentIds, save: true))
						return;
					refreshAll?.Invoke();
				});

			void Apply()
			{
				// When nothing matches, the first entry of the loaded array becomes the selection.
				var selected = mods.FirstOrDefault(x => GetModKey(x) == selectedUserModKey);
				if(selected == null && mods.Length > 0)
				{
					selected = mods[0];
					selectedUserModKey = GetModKey(selected);
				}
				// With no usable mod, the panel shows a prompt to create one, and the start button
				// is the only one left interactable.
				if(selected == null || selected.id.IsNullOrEmpty())
				{
					view.detailIcon.sprite = getFallbackIcon();
					view.detailTitle.SetText("请先创建MOD".Localize());
					view.detailMeta.SetText(string.Empty);
					view.detailDesc.SetText(string.Empty);
					startButton.interactable = true;
					UIWorkshopUtil.SetButtonsInteractable(false, enableButton, openFolderButton, uploadButton, openWebButton);
					return;
				}

				view.detailTitle.SetText(selected.name.IsNotNullOrEmpty() ? selected.name : selected.id);
				view.detailMeta.SetText("ID: " + selected.id + "\n" + "已发布".Localize() + ": " + (selected.publishedId != 0 ? "是".Localize() : "否".Localize()));
				view.detailDesc.SetText("本地自制MOD。可在此启用、上传到工坊、打开目录。".Localize());
				startButton.interactable = true;
				UIWorkshopUtil.SetButtonsInteractable(true, enableButton, openFolderButton, uploadButton, openWebButton);
				// The label names the action the button will take, and its listener toggles the
				// current enabled state.
				enableButton.SetText(Util.assetManager.GetModEnabled(selected.id) ? "禁用".Localize() : "启用".Localize());
				enableButton.SetListener(() =>
				{
					Util.assetManager.SetModEnabled(selected.id, !Util.assetManager.GetModEnabled(selected.id));
					refreshAll?.Invoke();
				});

				openFolderButton.SetListener(() => Application.OpenURL(selected.folderPath));
				openWebButton.interactable = selected.publishedId != 0;
				openWebButton.SetListener(() => WorkshopUtil.OpenWebWorkshopItem(selected.publishedId));
				// The button stays disabled until the awaited upload returns. The progress text
				// adds a percentage only when progress is above zero, so 0.42 shows as 42%.
				uploadButton.SetListener(async () =>
				{
					uploadButton.interactable = false;
					WorkshopUploadModArgs ctx = null;
					ctx = new WorkshopUploadModArgs
					{
						publishedId = selected.publishedId,
						folderPath = selected.folderPath,
						iconFilePath = selected.iconFilePath,
						progressCallback = (state, progress) =>
						{
							uploadButton.SetText(state + (progress > 0f ? $"({progress:P0})" : null));
						},
						onSucceed = () =>
						{
							Util.OpenUIMessageBox("上传成功！".Localize());
							refreshAll?.Invoke();
						},
						onFailed = (err) =>
						{
							Util.OpenUIMessageBox("上传失败！".Localize() + err);
						},
						onCreateMod = () =>
						{
							// ctx is assigned before the upload runs, so the publishedId it holds
							// after the mod is created is written into the mod info and saved.
							selected.publishedId = ctx.publishedId;
							selected.Save();
						},
					};
					await WorkshopUtil.UploadMod(ctx);
					if(ctx.userNeedsToAcceptWorkshopLegalAgreement)
					{
						Util.OpenUIMessageBox("因为您是第一次上传，所以需要同意Steam的用户协议。".Localize(), () =>
						{
							WorkshopUtil.OpenWebWorkshopLegalAgreement(ctx.publishedId);
						});
					}

					uploadButton.interactable = true;
					uploadButton.SetText("上传".Localize());
				});

				view.detailIcon.sprite = getFallbackIcon();
			}

			Apply();
		}

		/// <summary>
		/// Published mods use their publishedId. Unpublished mods use the id's string hash
		/// reinterpreted as uint, with a null id treated as empty. A null mod gives 0.
		/// </summary>
		internal static ulong GetModKey(ModInfo mod)
		{
			if(mod == null)
				return 0;
			if(mod.publishedId == 0)
				return (uint)(mod.id ?? string.Empty).GetHashCode();
			return mod.publishedId;
		}

	}
}
