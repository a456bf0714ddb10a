/*
 * Builds the end-of-battle settlement panel from a SettleInfo, plays its reveal animation, then
 * destroys its own game object. Start runs AnimateShow, which first collects the field rows: the
 * optional ranking, experience, item rewards not added by rating, and then the caller's own
 * fields. It creates those rows at alpha 0, sets up three rating stars and the rating-reward text,
 * and then reveals each element in turn. Every reveal goes through AnimateFloat, which returns to
 * a resting value cached in initialValueDict. SettleInfo, SettleItemRewardInfo and
 * SettleUIFieldInfo are plain data the caller fills before Start runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
	public class UISettle : AgsBehaviour
	{
		/// <summary>
		/// Each child lookup goes through FindChild, which receives its backing field by ref. The
		/// prefab properties are looked up inside their own group.
		/// </summary>
		public RectTransform panel => this.FindChild(ref _panel);
		private RectTransform _panel;

		public RectTransform fieldGroup => panel.FindChild(ref _fieldGroup);
		private RectTransform _fieldGroup;

		public RectTransform fieldPrefab => fieldGroup.FindChild(ref _fieldPrefab);
		private RectTransform _fieldPrefab;

		public RectTransform rateGroup => panel.FindChild(ref _rateGroup);
		private RectTransform _rateGroup;

		public RectTransform ratePrefab => rateGroup.FindChild(ref _ratePrefab);
		private RectTransform _ratePrefab;

		public TMP_Text ratingRewardText => panel.FindChild(ref _ratingRewardText);
		private TMP_Text _ratingRewardText;

		public bool isPlaying { get; private set; }

		public float time { get; private set; }

		/// <summary>
		/// Must be assigned before Start, because AnimateShow reads its members without a null
		/// check.
		/// </summary>
		public SettleInfo info { get; set; }

		[Button]
		private void Start()
		{
			StartCoroutine(AnimateShow(info));
		}

		private IEnumerator AnimateShow(SettleInfo info)
		{
			var fields = new List<SettleUIFieldInfo>();
			// Adds a ranking row only when leaderboardRanking has a value.
			if (info.leaderboardRanking is double ranking)
			{
				fields.Add(new SettleUIFieldInfo
				{
					label = "{0}排名".Localize().TryFormat(BuiltinSpriteIds.ui_leaderboardIcon.AddRichTagSpriteName()),
					valueString = Util.FormatCount(ranking, 2),
					isNewRecord = info.leaderboardRankingChanged
				});
			}

			fields.Add(new SettleUIFieldInfo
			{
				label = "{0}经验值".Localize().TryFormat(BuiltinSpriteIds.ui_exp.AddRichTagSpriteName()),
				valueString = $"+{info.expReward}",
			});
			// Rewards added by rating go to ratingRewardText instead of here. A reward whose item
			// is null gives null == false, which is false, so it is left out along with Npc items.
			// A nonzero extraCount becomes the row's reward string.
			info.itemRewards?
				.Where(x => !x.addedByRating && x.item?.IsType(ConfigIds.type_Npc) == false)?
				.Foreach(x => fields.Add(new SettleUIFieldInfo
				{
					label = x?.item?.iconAndStarRichTextAndDisplayName,
					valueString = "+" + Util.FormatCount(x.count, 2),
					rewardString = x.extraCount != 0 ? "+" + Util.FormatCount(x.extraCount, 2) : null,
				}));

			// The caller's fields come after the built-in rows. A null list adds nothing.
			fields.AddRange(info.fields.EmptyIfNull());
			// Every text starts at alpha 0. The new-record text is filled on every row, but it is
			// only animated where isNewRecord is set.
			fieldPrefab.RefreshElements(fields.Count, this.fieldGroup, (e, i) =>
			{
				var fieldInfo = fields[i];
				var uiField = e.GetOrAddComponent<UIField>();
				uiField.labelText.SetCanvasGroupAlpha(0).SetText(fieldInfo.label);
				uiField.valueText.SetCanvasGroupAlpha(0).SetText(fieldInfo.valueString);
				uiField.rewardText.SetCanvasGroupAlpha(0).SetText(fieldInfo.rewardString);
				uiField.newRecordText.SetCanvasGroupAlpha(0).SetText("新记录!!".Localize());
			});

			// Picks the sprite by the first threshold met: rating 2.7 gives aplus, and a negative
			// rating gives "ui_unknown".
			var spriteAssetName = info.rating switch
			{
				>= 2.95f => BuiltinSpriteIds.ui_settleRating_s,
				>= 2.5f => BuiltinSpriteIds.ui_settleRating_aplus,
				>= 2f => BuiltinSpriteIds.ui_settleRating_a,
				>= 1f => BuiltinSpriteIds.ui_settleRating_b,
				>= 0f => BuiltinSpriteIds.ui_settleRating_c,
				_ => "ui_unknown"
			};
			Util.assetManager.Sprite.Get(spriteAssetName, true);

			rateGroup.SetCanvasGroupAlpha(0);
			ratePrefab.RefreshElements(3, rateGroup, (e, i) =>
			{
				var fillObj = e.FindChild<Image>("fill");
				// For rating 1.4, ceil is 2, so stars 0 and 1 are active with fills 1 and 0.4, and
				// star 2 stays inactive.
				var fillActive = i < Mathf.Ceil(info.rating);
				fillObj.SetCanvasGroupAlpha(0).SetActive(fillActive);
				fillObj.fillAmount = Mathf.Clamp01(info.rating - i);
				var fillEx = fillObj.GetOrAddComponent<UIImageEx>();
				fillEx.backFlameColor = ThemeColors.red;
				fillEx.pixelateScale = 1;
			});

			// Builds one line per rating reward, shaped as icon+count or icon+count(+extra),
			// joined by newlines.
			ratingRewardText.SetCanvasGroupAlpha(0).SetText(info.itemRewards?.Where(x => x.addedByRating)?.Select(x => x.item?.iconAndStarRichText + "+" + Util.FormatCount(x.count, 2) + (x.extraCount != 0 ? "(+" + Util.FormatCount(x.extraCount, 2) + ")" : "")).JoinStrings("\n"));

			Util.PlaySound(SoundIds.uiBattleEndStatOpen);

			yield return null;

			var uiFieldItemObjs = fieldGroup.GetChildren().Skip(1).ToArray();
			// Each of these sounds plays at most once for the whole panel, before the rows appear,
			// not once per row.
			if (fields.Any(x => x.isNewRecord))
			{
				Util.PlaySoundWithRandomPitch(SoundIds.uiBattleEndStatNewRecord);
			}
			if (fields.Any(x => x.rewardString.IsNotNullOrEmpty()))
			{
				Util.PlaySoundWithRandomPitch(SoundIds.uiBattleEndStatScoreShow);
			}
			for (int i = 0; i < fields.Count; i++)
			{
				// Each element's AnimateFloat returns after 0.05s while its motion keeps running,
				// so the rows appear in a quick cascade rather than waiting for one another.
				yield return this.AnimateShow(uiFieldItemObjs[i].GetOrAddComponent<UIField>(), fields[i]);
			}

			yield return new WaitForSecondsRealtime(0.5f);

			yield return this.AnimateAnchoredPositionY(rateGroup, 0.3f, 10);

			for (int i = 0; i < 3; i++)
			{
				Image fillObj = rateGroup.GetChild(i + 1).FindChild<Image>("fill");
				// Uses the same ceil condition as the setup, so only the active stars animate and
				// play the sound.
				if (i < Mathf.Ceil(info.rating))
				{
					yield return new WaitForSecondsRealtime(0.3f);
					Util.PlaySound(SoundIds.uiBattleEndStatRate);
					yield return this.AnimateAnchoredPositionY(fillObj, 0.3f, 10);
				}
			}

			yield return new WaitForSecondsRealtime(0.5f);

			yield return this.AnimateAnchoredPositionX(ratingRewardText, 0.3f, 10);

			// Nine seconds is longer than the 0.3s entry, 8s hold and 0.3s exit of the last
			// element, so everything has moved back out before the object is destroyed.
			yield return new WaitForSecondsRealtime(9);

			this.DestroyGameObject();
		}

		/// <summary>
		/// Reveals one row: the label always, and the value, new-record and reward texts only when
		/// they have content. The reward scales from its resting scale plus 0.3 down to that
		/// resting scale, for example 1.3 to 1.
		/// </summary>
		private IEnumerator AnimateShow(UIField uiField, SettleUIFieldInfo fieldInfo)
		{
			yield return AnimateAnchoredPositionY(uiField.labelText, 0.3f, 10);
			if (fieldInfo.valueString.IsNotNullOrEmpty())
			{
				yield return AnimateAnchoredPositionX(uiField.valueText, 0.3f, 10);
			}
			if (fieldInfo.isNewRecord)
			{
				yield return AnimateAnchoredPositionX(uiField.newRecordText, 0.3f, 10);
			}
			if (fieldInfo.rewardString.IsNotNullOrEmpty())
			{
				yield return AnimateLocalScale(uiField.rewardText, 0.3f, 0.3f);
			}
		}

		/// <summary>
		/// Added to each row at runtime. Its four texts are looked up among the row's children.
		/// </summary>
		public class UIField : AgsBehaviour
		{

			public TMP_Text labelText => this.FindChild(ref _labelText);
			private TMP_Text _labelText;

			public TMP_Text valueText => this.FindChild(ref _valueText);
			private TMP_Text _valueText;

			public TMP_Text rewardText => this.FindChild(ref _rewardText);
			private TMP_Text _rewardText;

			public TMP_Text newRecordText => this.FindChild(ref _newRecordText);
			private TMP_Text _newRecordText;

		}

		/// <summary>
		/// Keyed by component. The first call records the value, and later calls return that stored
		/// value even if the object is mid-animation, so repeated animations settle at the original
		/// spot. Every call for the same key must use the same TValue, or the cast fails.
		/// </summary>
		private Dictionary<object, object> initialValueDict = new Dictionary<object, object>();
		private TValue GetInitialValue<TObj, TValue>(TObj obj, Func<TObj, TValue> getValue)
		{
			if (initialValueDict.TryGetValue(obj, out var valueObj))
			{
				return (TValue)valueObj;
			}
			// The assignment expression stores the new value and also supplies it for the return.
			return (TValue)(initialValueDict[obj] = getValue(obj));
		}

		private IEnumerator AnimateLocalScale(Component obj, float duration, float delta)
		{
			// Reads only the x of the scale but writes a uniform scale on all three axes.
			return AnimateFloat(obj, duration, delta, static o => o.transform.localScale.x, static (o, v) => o.transform.localScale = Vector3.one * v);
		}
		private IEnumerator AnimateAnchoredPositionX(Component obj, float duration, float delta)
		{
			return AnimateFloat(obj, duration,delta, static o => o.GetRectTransform().anchoredPosition.x, static (o, v) => o.GetRectTransform().SetAnchoredPositionX(v));
		}
		private IEnumerator AnimateAnchoredPositionY(Component obj, float duration, float delta)
		{
			return AnimateFloat(obj, duration, delta, static o => o.GetRectTransform().anchoredPosition.y, static (o, v) => o.GetRectTransform().SetAnchoredPositionY(v));
		}
		/// <summary>
		/// Starts the real animation as a separate coroutine and waits only 0.05s of realtime,
		/// which sets the stagger seen by callers. Realtime waits ignore Time.timeScale.
		/// </summary>
		private IEnumerator AnimateFloat<TObj>(TObj obj, float duration, float delta, Func<TObj, float> getValue, Action<TObj, float> setValue) where TObj : Component
		{
			var initialValue = GetInitialValue(obj, getValue);
			StartCoroutine(AnimateFloat());
			yield return new WaitForSecondsRealtime(0.05f);

			IEnumerator AnimateFloat()
			{
				// Moves from initial + delta back to the initial value, holds for 8s, then moves
				// back toward the offset. The second call passes t => 1 - t as an extra argument.
				yield return Util.AnimateUI(obj, duration, initialValue + delta, initialValue, setValue, Mathf.Lerp);
				yield return new WaitForSecondsRealtime(8);
				yield return Util.AnimateUI(obj, duration, initialValue, initialValue + delta, setValue, Mathf.Lerp, static t => 1 - t);
			}
		}
	}
	public class SettleInfo
	{
		public List<SettleUIFieldInfo> fields = new List<SettleUIFieldInfo>();
		public double? leaderboardRanking;
		public bool leaderboardRankingChanged;

		/// <summary>
		/// Every overload ends in the last one. Numeric values are formatted with FormatCount to 2
		/// places.
		/// </summary>
		public SettleUIFieldInfo AddUIField(string label) => AddUIField(label, null);
		public SettleUIFieldInfo AddUIField(string label, string valueString) => AddUIField(label, valueString, null, false);
		public SettleUIFieldInfo AddUIField(string label, double value, bool isNewRecord) => AddUIField(label, value, null, isNewRecord);
		public SettleUIFieldInfo AddUIField(string label, double value, string rewardString, bool isNewRecord) => AddUIField(label, Util.FormatCount(value, 2), rewardString, isNewRecord);
		public SettleUIFieldInfo AddUIField(string label, string valueString, string rewardString, bool isNewRecord)
		{
			var uiField = new SettleUIFieldInfo
			{
				label = label,
				valueString = valueString,
				rewardString = rewardString,
				isNewRecord = isNewRecord
			};
			fields.Add(uiField);
			return uiField;
		}

		public float rating;
		public const float maxRate = 3;
		/// <summary>
		/// Scales rating into 0–1 against maxRate: 1.5 gives 0.5, and 4 clamps to 1.
		/// </summary>
		public float normalizedRating => Mathf.Clamp01(rating / maxRate);
		public List<SettleItemRewardInfo> itemRewards;
		public double expReward;
		/// <summary>
		/// Records a zero count with the given extra, so the row's value shows +0 formatted and its
		/// reward shows +count.
		/// </summary>
		public void AddItemRewardExtra(Item item, double count)
		{
			AddItemReward(item, 0, count, false);
		}
		/// <summary>
		/// Rating rewards appear in ratingRewardText, not as field rows.
		/// </summary>
		public void AddItemRewardByRating(Item item, double count)
		{
			AddItemReward(item, count, 0, true);
		}
		public void AddItemReward(Item item, double count, double extraCount = 0, bool addedByRating = false)
		{
			// The list is created on first use, so it stays null if nothing is added. UISettle
			// allows for that with ?. checks.
			itemRewards ??= new List<SettleItemRewardInfo>();
			itemRewards.Add(new SettleItemRewardInfo
			{
				item = item,
				count = count,
				extraCount = extraCount,
				addedByRating = addedByRating,
			});
		}
	}
	public class SettleItemRewardInfo
	{
		public Item item;
		public double count;
		public double extraCount;
		public bool addedByRating;
	}
	public class SettleUIFieldInfo
	{
		public string label;
		public string valueString;
		public string rewardString;
		public bool isNewRecord;

		public void SetPrettyValue(double value)
		{
			// "N0" rounds to a whole number and adds group separators for the current culture.
			// Each character then becomes a "number_" sprite tag, so 12345 turns into the tags 1,
			// 2, comma, 3, 4, 5.
			valueString = NumberToRichText(value.ToString("N0"));
		}
		private static string NumberToRichText(string numberStr)
		{
			var sb = new System.Text.StringBuilder();
			foreach (var c in numberStr)
			{
				var name = c switch
				{
					',' => "comma",
					'.' => "dot",
					'-' => "negative",
					'+' => "plus",
					'e' => "e",
					_ => c.ToString()
				};
				sb.Append(("number_" + name).AddRichTagSpriteName());
			}
			return sb.ToString();
		}


	}
}
