/*
 * Wraps one scenario command (its id and string arguments) and drives it through lookup, a
 * one-time prepare step and run, logging failures instead of throwing. A context is built either
 * from a scenario node or from a line of command text attached to a parent node. Commands that
 * open inventory windows set waiting, and RunRoutine yields frames until those windows clear it
 * before calling onFinish. Helpers read arguments as invariant-culture numbers or as item counts
 * that may be percentages or scaled by the stage reward.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Febucci.UI.Core;
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// 剧情过程中, 显示一段文本, 以及一个列表的指令的上下文对象
	/// </summary>
	public class ScenarioCommandContext
	{
		public UIScenario host;
		public string commandId;
		public string[] args;
		public int argCount => args?.Length ?? 0;
		public string arg0 => args?.Elem(0);
		public string arg1 => args?.Elem(1);
		public string arg2 => args?.Elem(2);
		public double arg0Number => GetArgNumber(0);
		public double arg1Number => GetArgNumber(1);
		public double arg2Number => GetArgNumber(2);

		/// <summary>
		/// Parses with invariant culture and thousands separators, so "1,500" gives 1500; a missing
		/// or unparsable argument returns defaultValue.
		/// </summary>
		public double GetArgNumber(int index, float defaultValue = 0)
		{
			if (!double.TryParse(args?.Elem(index), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result)) return defaultValue;
			return result;
		}

		/// <summary>
		/// Percent text is taken of the player's current count of itemId, and stageReward text of
		/// that item's stage reward at the current stage; an empty argument yields 1 and an
		/// unparsable one 0.
		/// </summary>
		public double GetArgItemCount(int index, string itemId)
		{
			TryParseItemCount(args?.Elem(index), out var result, itemId);
			return result;
		}

		/// <summary>
		/// Percent text is taken of baseValue; the stage reward passed here is 0, so any
		/// stageReward argument yields 0.
		/// </summary>
		public double GetArgItemCount(int index, double baseValue)
		{
			TryParseItemCount(args?.Elem(index), out var result, baseValue);
			return result;
		}

		/// <summary>
		/// The cast truncates toward zero, so "2.7" gives 2 and "-2.7" gives -2.
		/// </summary>
		public int GetArgInt(int index, int defaultValue = 0)
		{
			return (int)GetArgNumber(index, defaultValue);
		}

		public double preparedNumber
		{
			get
			{
				// Anything other than a boxed double, null included, reads as 0.
				if (preparedObj is double d) return d;
				else return 0;
			}
			set => preparedObj = value;
		}
		public object preparedObj;
		public bool hideOptionIfNotInteractable;
		public bool prepared { get; private set; }
		public ScenarioNodeData node { get; private set; }
		public string description;
		public Item descriptionItem;
		public bool waiting;
		/// <summary>
		/// Joins the seed, the node's grandparent and parent ids, its index and the stage number,
		/// so the same node in the same stage of the same game gives the same string; null links
		/// become empty segments.
		/// </summary>
		public string randomId => $"{Util.game?.seed}/{node?.parent?.parent?.id}/{node?.parent?.id}/{node?.indexInParent}/{Util.game?.currentStageNumber}";
		public System.Action onFinish;


		private ScenarioCommandContext(UIScenario host, string commandId, string[] args)
		{
			this.host = host;
			this.commandId = commandId;
			this.args = args;
		}

		public static ScenarioCommandContext CreateFromNode(UIScenario host, ScenarioNodeData node)
		{
			var ctx = new ScenarioCommandContext(host, node.commandId, node.args);
			ctx.node = node;
			return ctx;
		}

		public static ScenarioCommandContext CreateFromCode(UIScenario host, string code, ScenarioNodeData parentNode)
		{
			var node = new ScenarioNodeData(code, true);
			var ctx = new ScenarioCommandContext(host, node.commandId, node.args);
			// The parsed node only supplies id and args; node is set to parentNode so randomId and
			// other node lookups use the enclosing node.
			ctx.node = parentNode;
			return ctx;
		}

		public IEnumerator RunRoutine()
		{
			// After Run, waiting is checked once per frame, and onFinish fires only when it is
			// false.
			Run();
			while (waiting) yield return null;
			onFinish?.Invoke();
		}


		public object Run()
		{
			if (TryGetDefinition(out var def))
			{
				// Prepare comes before run so run can use whatever prepare stored; it is skipped
				// if already done.
				TryPrepare();
				try
				{
					def?.run?.Invoke(this);
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
			else
			{
				LogUnknownCommand(commandId, args);
			}
			// Returns whatever prepare or run stored; for an unknown command it is the value
			// preparedObj already held.
			return preparedObj;
		}


		public void TryPrepare()
		{
			if (prepared) return;
			if (TryGetDefinition(out var def))
			{
				try
				{
					def?.prepare?.Invoke(this);
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
				// Set even when prepare threw, so a failing prepare is not retried; an unknown
				// command leaves it false.
				prepared = true;
			}
			else
			{
				LogUnknownCommand(commandId, args);
			}
		}

		private static void LogUnknownCommand(string commandId, string[] args)
		{
			var text = "未知的指令: {0}, 参数:{1}";
			UnityEngine.Debug.LogError(text.Localize().TryFormat(commandId, args.ToLogString()));
		}

		public bool interactable = true;
		private static string stageRewardPrefix = "stageReward";
		public UIInventoryOverlay ShowUIInventoryOverlay()
		{
			// Hides the continue button and holds RunRoutine until the overlay's onClose restores
			// both.
			waiting = true;
			host.continueButtonActive = false;
			return Util.OpenUIInventoryOverlay(x =>
			{
				x.onClose = () =>
				{
					waiting = false;
					host.continueButtonActive = true;
				};
			});
		}

		public bool AddItem(Item item, int count = 1)
		{
			Util.player.AddItem(item, count, out var cell);
			// Without a cell coordinate the item was not placed, so no window opens and the
			// command does not wait.
			if (cell is not Vector3Int coord) return false;
			// Items that don't occupy the inventory skip the gain window, so nothing waits on
			// them.
			if (item?.config?.notOccupyInventory != true)
			{
				waiting = true;
				Util.OpenUIInventoryForGainItem(coord, w =>
				{
					w.onClose += () =>
					{
						waiting = false;
					};
				});
			}
			return true;
		}


		public bool TryGetDefinition(out ScenarioCommandScript def)
		{
			return ScenarioCommandUtil.TryGetDefinition(commandId, argCount, out def);
		}
		/// <summary>
		/// 尝试解析任意资源个数文本 (除了奖励算法)
		/// </summary>
		/// <returns>是否解析成功</returns>
		static bool TryParseItemCount(string text, out double result, out bool isPercent, out bool isBasedOnStageReward)
		{
			result = 0;
			isPercent = false;
			isBasedOnStageReward = false;
			if (text == null) return false;
			var resultText = text;
			// The bare prefix means exactly one stage reward: result 1, later multiplied by the
			// stage reward count.
			if (resultText == stageRewardPrefix)
			{
				result = 1;
				isBasedOnStageReward = true;
				return true;
			}

			// 检查前缀
			isBasedOnStageReward = resultText.StartsWith(stageRewardPrefix);
			// Prefix and suffix stack: "stageReward150%" leaves "150" with both flags set.
			if (isBasedOnStageReward) resultText = resultText.Substring(stageRewardPrefix.Length);

			// 检查后缀
			isPercent = resultText.EndsWith("%");
			if (isPercent) resultText = resultText.Substring(0, resultText.Length - 1);

			// 解析
			return double.TryParse(resultText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
		}

		static bool TryParseItemCount(string text, out double result, double baseValue, double stageReward)
		{
			result = 0;
			// Empty text returns false but sets result 1, which callers that ignore the return
			// value use as a default count of 1.
			if (text.IsNullOrEmpty())
			{
				result = 1;
				return false;
			}

			double param;
			if (TryParseItemCount(text, out param, out var isPercent, out var isBasedOnStageReward))
			{
				// E.g. "50%" with baseValue 200 gives 200 × 50 × 0.01 = 100, and "stageReward150%"
				// with a stage reward of 4 gives 4 × 1.5 = 6; either is then rounded.
				if (isBasedOnStageReward) result = stageReward * (isPercent ? param * 0.01d : param);
				else result = isPercent ? (baseValue * param * 0.01d) : param;
				result = result.Round();
				return true;
			}
			return false;
		}
		static bool TryParseItemCount(string text, out double result, double baseValue)
		{
			return TryParseItemCount(text, out result, baseValue, 0);
		}

		static bool TryParseItemCount(string text, out double result, string itemId)
		{
			// The stage reward is computed only when the text starts with the prefix; otherwise 0
			// is passed.
			return TryParseItemCount(text, out result, Util.player.GetItemCount(itemId), text?.StartsWith(stageRewardPrefix) == true ? GameFormulas.GetStageRewardItemCount(itemId, Util.game.currentStageNumber) : 0);

		}
	}
}
