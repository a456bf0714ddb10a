/*
 * Static balance formulas that turn a stage number, and sometimes boss and elite flags, into
 * rewards, monster stats, experience and prices. Most per-stage rewards go through GetReward,
 * which picks a multiplier of 1, 3, 5 or 7 from the flags and scales it by the stage number and a
 * per-resource factor. The "all stages" variants feed the stage-1 value into
 * MultiplyBaseWithSumOfConsecutives. For a value that grows linearly with stage, that gives the
 * sum over stages 1..n. Item counts divide a reward by the amount one item gives and round up, and
 * GetStageRewardItemCount picks the count function by item id through a dictionary.
 */
using System;
using System.Collections.Generic;
using static System.Math;

namespace GameCore
{
    public static class GameFormulas
    {
        public delegate double GetStageRewardDelegate(int stageNumber, bool hasBoss = false, bool hasElite = false);

        /// <summary>
        /// Maps an item config id to its per-stage count function; only these three ids are
        /// handled, and any other id takes the error branch in GetStageRewardItemCount. The money
        /// entry returns a money amount from GetStageRewardMoney rather than a rounded item count.
        /// </summary>
        public static Dictionary<string, GetStageRewardDelegate> stageRewardItemCountFuncDict = new()
        {
            { ConfigIds.item_moneyItem, GetStageRewardMoney },
            { ConfigIds.item_sinisterHeart, GetStageRewardMpItemCount },
            { ConfigIds.item_kindHeart, GetStageRewardHpItemCount }
        };

        /// <summary>
        /// Amount one item supplies; a reward divided by it and rounded up is the number of items.
        /// At 1 the count equals the reward itself.
        /// </summary>
        private static double hpItemAdd = 1;

        private static double armorItemAdd = 1;

        private static double mpItemAdd = 1;

        private static double mpRecoverItemAdd = 1;

        /// <summary>
        /// Stage after which the endless growth terms apply to monster attack and hp; it also
        /// serves as the money multiplier in GetStageRewardMoney.
        /// </summary>
        public const int maxStageNumber = 40;

        /// <summary>
        /// Uses 40 as the per-stage factor, e.g. stage 3 with a boss: (1 + 4) * 3 * 40 = 600.
        /// </summary>
        public static double GetStageRewardMoney(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return GetReward(stageNumber, maxStageNumber, hasBoss, hasElite);
        }

        public static double GetAllStagesRewardMoney(int stageNumber)
        {
            // Stage-1 money without flags is 40, so for 3 stages this is 40 * 3 * 4 / 2 = 240,
            // matching 40 + 80 + 120.
            return MultiplyBaseWithSumOfConsecutives(GetStageRewardMoney(1), stageNumber);
        }

        public static double GetStageMonsterDropMoney(int stageNumber)
        {
            return GetStageRewardMoney(stageNumber);
        }

        public static double GetAllStagesMonsterDropMoney(int stageNumber)
        {
            return MultiplyBaseWithSumOfConsecutives(GetStageMonsterDropMoney(1), stageNumber);
        }

        public static double GetStageTotalMoney(int stageNumber)
        {
            // Drop money is the same value as reward money, so this is twice the stage reward.
            return GetStageMonsterDropMoney(stageNumber) + GetStageRewardMoney(stageNumber);
        }

        public static double GetAllStageTotalMoney(int stageNumber)
        {
            return GetAllStagesRewardMoney(stageNumber) + GetAllStagesMonsterDropMoney(stageNumber);
        }

        public static double GetStageRewardHp(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            // Hp and mp both use a factor of 8, armor and mp recovery a factor of 2.
            return GetReward(stageNumber, 8f, hasBoss, hasElite);
        }

        public static double GetAllStagesRewardHp(int stageNumber)
        {
            return MultiplyBaseWithSumOfConsecutives(GetStageRewardHp(1), stageNumber);
        }

        public static double GetStageRewardMp(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return GetReward(stageNumber, 8f, hasBoss, hasElite);
        }

        public static double GetAllStagesRewardMp(int stageNumber)
        {
            return MultiplyBaseWithSumOfConsecutives(GetStageRewardMp(1), stageNumber);
        }

        public static double GetStageRewardArmor(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return GetReward(stageNumber, 2f, hasBoss, hasElite);
        }

        public static double GetAllStagesRewardArmor(int stageNumber)
        {
            return MultiplyBaseWithSumOfConsecutives(GetStageRewardArmor(1), stageNumber);
        }

        public static double GetStageRewardMpRecover(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return GetReward(stageNumber, 2f, hasBoss, hasElite);
        }

        public static double GetAllStagesRewardMpRecover(int stageNumber)
        {
            return MultiplyBaseWithSumOfConsecutives(GetStageRewardMpRecover(1), stageNumber);
        }

        public static double GetStageRewardHpItemCount(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            // Ceiling rounds any fractional reward up to a whole item, e.g. stage 2 with an elite
            // gives (1 + 2) * 2 * 8 = 48 hp, which is 48 items at hpItemAdd 1.
            return Ceiling(GetStageRewardHp(stageNumber, hasBoss, hasElite) / hpItemAdd);
        }

        public static double GetStageRewardMpItemCount(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return Ceiling(GetStageRewardMp(stageNumber, hasBoss, hasElite) / mpItemAdd);
        }

        public static double GetStageRewardArmorItemCount(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return Ceiling(GetStageRewardArmor(stageNumber, hasBoss, hasElite) / armorItemAdd);
        }

        public static double GetStageRewardMpRecoverItemCount(int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            return Ceiling(GetStageRewardMpRecover(stageNumber, hasBoss, hasElite) / mpRecoverItemAdd);
        }

        public static double GetStageRewardItemCount(string itemId, int stageNumber, bool hasBoss = false, bool hasElite = false)
        {
            // An unknown id is logged through Unity as an error and yields 0 instead of throwing.
            if (stageRewardItemCountFuncDict.TryGetValue(itemId, out var func))
            {
                return func(stageNumber, hasBoss, hasElite);
            }
            UnityEngine.Debug.LogError("GetStageRewardItemCount not implemented for itemId: " + itemId);
            return 0;
        }

        /// <summary>
        /// The multiplier starts at 1 and gains 2 for an elite and 4 for a boss, so it is 1, 3, 5
        /// or 7 before scaling by stageNumber * mul. Stage 0 gives 0.
        /// </summary>
        private static double GetReward(int stageNumber, float mul, bool hasBoss, bool hasElite)
        {
            double num = 1.0;
            if (hasElite)
            {
                num += 2.0;
            }

            if (hasBoss)
            {
                num += 4.0;
            }

            num *= stageNumber * mul;
            return num;
        }

        public static double GetMonsterDropMoney(int stageNumber, float spawnDuration)
        {
            // The negated test also catches NaN, so zero, negative and NaN durations all return 0
            // instead of dividing.
            if (!(spawnDuration > 0f))
            {
                return 0.0;
            }

            // Spreads the stage's drop money over the spawn duration, e.g. stage 2 over 10: 80 /
            // 10 = 8.
            return GetStageMonsterDropMoney(stageNumber) / (double)spawnDuration;
        }

        public static double GetEstimatedMonsterAtk(int stageNumber, double? growthMul, double? endlessGrowthMul)
        {
            // Stage 5 with null multipliers gives 10 + 5 = 15.
            return 10.0 + GetMonsterAtkBonus(10.0, stageNumber, growthMul, endlessGrowthMul);
        }

        /// <summary>
        /// curValue is not read; the bonus is linear, stage * growthMul, plus (stage - 40) *
        /// endlessGrowthMul past stage 40, with null multipliers counted as 1. Stage 45 with nulls:
        /// 45 + 5 = 50.
        /// </summary>
        public static double GetMonsterAtkBonus(double curValue, int stageNumber, double? growthMul, double? endlessGrowthMul)
        {
            double num = (double)stageNumber * (growthMul ?? 1.0);
            if (stageNumber > maxStageNumber)
            {
                num += (double)(stageNumber - maxStageNumber) * (endlessGrowthMul ?? 1.0);
            }

            return num;
        }

        public static double GetMonsterHpBonus(double curValue, int stageNumber, double growthRate, double endlessGrowthRate)
        {
            // Exponential growth from stage 1, where the power is 0 and the bonus equals curValue.
            // Past stage 40 it adds curValue * endlessGrowthRate^((0.1 * k)^3.2) for k stages past
            // 40, so at k = 10 the exponent is exactly 1.
            double num = curValue * Pow(growthRate, stageNumber - 1);
            if (stageNumber > maxStageNumber)
            {
                int num2 = stageNumber - maxStageNumber;
                num += curValue * Pow(endlessGrowthRate, Pow((double)num2 * 0.1, 3.2));
            }

            return num;
        }

        public static double GetMonsterHpWithBonus(double curValue, int stageNumber, double growthRate, double endlessGrowthRate)
        {
            double monsterHpBonus = GetMonsterHpBonus(curValue, stageNumber, growthRate, endlessGrowthRate);
            // Base plus bonus, so at stage 1 the result is twice curValue.
            return curValue + monsterHpBonus;
        }

        public static double GetUnlockCharacterFromNormalized(double v)
        {
            return v * 5.0;
        }

        public static double GetUnlockLevelFromNormalized(double v)
        {
            return v * 10.0;
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        public static double GetStageRewardExp(double stageNumber, double expMul, bool hasBoss)
        {
            return GetStageRewardExp(stageNumber, expMul, hasBoss, false);
        }

        public static double GetStageRewardExp(double stageNumber, double expMul, bool hasBoss, bool hasElite)
        {
            // Base 2, plus 6 for a boss and 3 for an elite, then scaled by stage * 60 and expMul.
            double num = 2.0;
            if (hasBoss)
            {
                num += 6.0;
            }

            if (hasElite)
            {
                num += 3.0;
            }

            num *= stageNumber * 60.0;
            num *= expMul;
            // The extra term starts at 80 * stage² and shrinks linearly to 0 at stage 40. Past 40,
            // t exceeds 1 and it turns negative, which the Max below floors at 0. Stage 1, expMul
            // 1, no flags: 120 + (80 - 80 * 0.025) = 120 + 78 = 198.
            num += Lerp(Pow(stageNumber, 2.0) * 80.0, 0.0, stageNumber / 40.0);
            num = Max(num, 0.0);
            return num.Round();
        }

        public static double GetAllStageRewardExp(double stageCount, double expMul)
        {
            // Scales the stage-1 experience by n(n + 1) / 2, treating experience as linear in the
            // stage number.
            return MultiplyBaseWithSumOfConsecutives(GetStageRewardExp(1.0, expMul, hasBoss: false, hasElite: false), stageCount);
        }

        public static double GetLevelupExp(int level)
        {
            // Level 1 needs 2000 + 2² * 80 = 2320.
            return 2000.0 + Pow(1 + level, 2) * 80.0;
        }

        public static double GetAllLevelupExp(int levelCount)
        {
            double num = 0.0;
            // Sums levels 1..levelCount; a count of zero or less returns 0.
            for (int i = 1; i <= levelCount; i++)
            {
                num += GetLevelupExp(i);
            }

            return num;
        }

        public static int GetLevelupRewardTalentPoint()
        {
            return 10;
        }

        public static double GetPrice(double priceFactor, int stageNumber)
        {
            // Equals priceFactor * 20 * (1 + 1.5 * stage), e.g. factor 1 at stage 2: 20 + 60 = 80.
            return priceFactor * 20.0 + priceFactor * 20.0 * (double)stageNumber * 1.5;
        }

        public static double MultiplyBaseWithSumOfConsecutives(double baseValue, double count)
        {
            // Closed form base * n(n + 1) / 2, e.g. count 4 gives 10 * base.
            return count * (1.0 + count) * baseValue / 2.0;
        }

        public static double GetGeometricSequenceSum(double baseValue, int count, double q)
        {
            if (count == 0)
            {
                return 0.0;
            }

            // Sum of base * q^i for i from 0 to count - 1, e.g. base 1, q 2, count 3: (1 - 8) / (1
            // - 2) = 7 = 1 + 2 + 4.
            double num = 1.0 - Pow(q, count);
            return baseValue * num / (1.0 - q);
        }
    }
}
