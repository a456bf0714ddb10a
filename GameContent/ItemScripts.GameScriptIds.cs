namespace GameContent
{
	public static partial class ItemScripts
	{
		// ids of the field scripts in FieldScripts/FieldScripts.GameScripts.cs (GameScript.Register)
		public const string AddProjectileRadius_onInit = nameof(AddProjectileRadius_onInit);
		public const string CountOfItemReward_onInit = nameof(CountOfItemReward_onInit);
		public const string EnemyDropItemsByIds_onInit = nameof(EnemyDropItemsByIds_onInit);
		public const string ExtendRepaytimeByScalar_onInit = nameof(ExtendRepaytimeByScalar_onInit);
		public const string ItemOnEquipBoostByCountOfSurroundingItem_onActiveCounts = nameof(ItemOnEquipBoostByCountOfSurroundingItem_onActiveCounts);
		public const string ItemOnEquipBoostByItem_onActiveCounts2 = nameof(ItemOnEquipBoostByItem_onActiveCounts2);
		public const string ItemOnEquipBoostByNextItemFieldValue_onActiveCounts = nameof(ItemOnEquipBoostByNextItemFieldValue_onActiveCounts);
		public const string ItemOnEquipBoostByTotalCountOfParentItems_onActiveCounts = nameof(ItemOnEquipBoostByTotalCountOfParentItems_onActiveCounts);
		public const string ItemOnEquipBoostByTotalPriceOfParentItems_onActiveCounts = nameof(ItemOnEquipBoostByTotalPriceOfParentItems_onActiveCounts);
		public const string ItemOnEquipBuyBoostByItem_onActiveCounts = nameof(ItemOnEquipBuyBoostByItem_onActiveCounts);
		public const string ItemOnEquipBuyPowerupByItem_onActiveCounts = nameof(ItemOnEquipBuyPowerupByItem_onActiveCounts);
		public const string ItemOnEquipPowerupByCountOfSurroundingItem_onActiveCounts = nameof(ItemOnEquipPowerupByCountOfSurroundingItem_onActiveCounts);
		public const string ItemOnEquipPowerupByItem_onActiveCounts = nameof(ItemOnEquipPowerupByItem_onActiveCounts);
		public const string ItemOnEquipPowerupByItem_onActiveCounts1 = nameof(ItemOnEquipPowerupByItem_onActiveCounts1);
		public const string ItemOnEquipPowerupByItem_onActiveCounts2 = nameof(ItemOnEquipPowerupByItem_onActiveCounts2);
		public const string ItemOnEquipPowerupByNextItemFieldValue_onActiveCounts = nameof(ItemOnEquipPowerupByNextItemFieldValue_onActiveCounts);
		public const string ItemOnEquipPowerupBySomeItemPrice_onActiveCounts = nameof(ItemOnEquipPowerupBySomeItemPrice_onActiveCounts);
		public const string ItemOnEquipPowerupBySurroundingItemPrice_onActiveCounts = nameof(ItemOnEquipPowerupBySurroundingItemPrice_onActiveCounts);
		public const string ItemOnEquipPowerupByTotalCountOfParentItems_onActiveCounts = nameof(ItemOnEquipPowerupByTotalCountOfParentItems_onActiveCounts);
		public const string ItemOnEquipPowerupByTotalPriceOfParentItems_onActiveCounts = nameof(ItemOnEquipPowerupByTotalPriceOfParentItems_onActiveCounts);
		public const string ItemOnEquipSellBoostByItem_onActiveCounts = nameof(ItemOnEquipSellBoostByItem_onActiveCounts);
		public const string ItemOnEquipSellPowerupByItem_onActiveCounts = nameof(ItemOnEquipSellPowerupByItem_onActiveCounts);
		public const string JudgeDealDamageByCharacterHasItem_onInit = nameof(JudgeDealDamageByCharacterHasItem_onInit);
		public const string Others_onInit = nameof(Others_onInit);
		public const string RespawnDamageSubCharacterTimeByRcur_onInit = nameof(RespawnDamageSubCharacterTimeByRcur_onInit);
		public const string RespawnSubCharacterIfCountLessThenN_onUpdate = nameof(RespawnSubCharacterIfCountLessThenN_onUpdate);
		public const string RespawnSubCharacterTimeByRcur_onInit = nameof(RespawnSubCharacterTimeByRcur_onInit);
		public const string SetCharacterCountByItem_onInit = nameof(SetCharacterCountByItem_onInit);
		public const string ShopAppearPerWaveFor_onInit = nameof(ShopAppearPerWaveFor_onInit);
		public const string SpawnDamageSubCharByItemWhenListenerTriggered_onInit = nameof(SpawnDamageSubCharByItemWhenListenerTriggered_onInit);
		public const string blessingRcurUniqueItem_onInit = nameof(blessingRcurUniqueItem_onInit);
		public const string damageToProjectile_onInit = nameof(damageToProjectile_onInit);
		public const string enemyDropItems_onInit = nameof(enemyDropItems_onInit);
		public const string enemyDropMoney_onInit = nameof(enemyDropMoney_onInit);
		public const string setBodyRatioToValue_onInit = nameof(setBodyRatioToValue_onInit);
		public const string setCharacterState_onInit = nameof(setCharacterState_onInit);
		public const string setPoisonedStatus_onInit = nameof(setPoisonedStatus_onInit);
		public const string setRotateProjectileMode_onInit = nameof(setRotateProjectileMode_onInit);
		public const string spawnDamageSubCharacterLoop_onInit = nameof(spawnDamageSubCharacterLoop_onInit);
		public const string visionCircle_onInit = nameof(visionCircle_onInit);
		public const string visionLights_onInit = nameof(visionLights_onInit);
	}
}
