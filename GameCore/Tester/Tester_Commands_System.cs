/*
 * Registers system commands: time-speed toggles, showing the console, running a command from the
 * clipboard, deleting the autosave, reloading, logging the item pool, restarting with the current
 * character, and enabling a mod by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_System()
		{
			AddCommand("TimeScaleDivide", "游戏速度变慢".I18NFinal(), "系统".I18NFinal(), () =>
			{
				Util.game.timeSpeedSlow = !Util.game.timeSpeedSlow;
			});

			AddCommand("ShowConsole", "显示控制台".I18NFinal(), "系统".I18NFinal(), KeyCode.F2, () =>
			{
				isConsoleVisible = true;
			});
			AddCommand("ToggleTimeScale50", "开关时间加速".I18NFinal(), "系统".I18NFinal(), KeyCode.T, () =>
			{
				Util.game.timeSpeedFast = !Util.game.timeSpeedFast;
			});
			AddCommand("RunCommandFromClipboard", "运行剪贴板里的指令".I18NFinal(), "系统".I18NFinal(), KeyCode.Q, () =>
			{
				var code = GUIUtility.systemCopyBuffer;
				if (!RunCommandCode(code))
				{
					UIMessageStrip.Show("无效指令：{0}".I18NFinal().TryFormat(code), 0.5f);
				}
			});
			// Deletes slot 0 and reloads the app past the title screen; Reload below saves to slot
			// 0 before doing the same.
			AddCommand("DeleteDataFile", "删除存档文件".I18NFinal(), "系统".I18NFinal(), () =>
			{
				Util.app.DeleteDataFile(0);
				App.skipTitle = true;
				AppEntry.ReloadApp();
			});
			AddCommand("LogPoolItems", "显示日志道具池".I18NFinal(), "系统".I18NFinal(), () =>
			{
				// Lists non-abstract configs eligible for the pool, grouped by inheritId in key
				// order; each group is headed by its parent's display name and count.
				var items = Util.GetConfigs().Where(x => x != null && x.CanAppearInPool(null, null, true) && !x.isAbstract).ToList();
				var list = new List<string> {
					"========== 道具池 ({0}个) ==========".TryFormat(items.Count)
				};
				foreach (var group in items.GroupBy(x => x.inheritId).OrderBy(g => g.Key))
				{
					list.Add("");
					list.Add("【{0}】({1}个)".TryFormat(Util.GetConfig(group.Key, true)?.finalDisplayName, group.Count()));
					list.AddRange(group.Select(x => $"  {x.id}: {x.nameOrTitle}"));
				}
				list.Add("====================================");
				AgsUtil.Log(list.JoinStrings("\n"));
			});

			AddCommand("Reload", "重新加载".I18NFinal(), "系统".I18NFinal(), KeyCode.R, () =>
			{
				Util.app.SaveData(0);
				App.skipTitle = true;
				AppEntry.ReloadApp();
			});

			AddCommand("RestartGame", "回到初始场景".I18NFinal(), "系统".I18NFinal(), () =>
			{
				Util.app.RestartGame( Util.player.character.id);
			});

			// Takes the mod id as the first argument, as in "EnableMod <id>", and logs an error
			// when no argument is given or no local mod has that id.
			AddCommand("EnableMod", "开启MOD".I18NFinal(), "系统".I18NFinal(), args =>
			{
				if (args.IsNullOrEmpty())
				{
					UnityEngine.Debug.LogError("请输入MOD ID".I18NFinal());
					return;
				}
				var modId = args[0];
				if (!Util.assetManager.LoadLocalModInfos().Any(x => x.id == modId))
				{
					UnityEngine.Debug.LogError("MOD {0} 不存在".I18NFinal().TryFormat(modId));
					return;
				}
				Util.assetManager.SetModEnabled(modId, true);
			});
		}
	}
}
