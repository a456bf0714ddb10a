/*
 * Represents an item lying in the world that a player can pick up. Create spawns the entity, sets
 * its item, count and model inside the creation callback, then adds it to a static set per item
 * id. OnDestroy removes it from that set and raises onAnyDestroy. Each update fades the model in,
 * bobs it around its first recorded height, and for money items or items with an auto-disappear
 * duration, starts a flashing effect five seconds before expiry and burns the item out at expiry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public class DroppedItem : Entity
    {
        public static readonly AgsAction<DroppedItem> onAnyDestroy = new AgsAction<DroppedItem>();
        /// <summary>
        /// Holds the live dropped items for each item id. Entries are added in OnCreate and removed
        /// in OnDestroy, and only when itemId is non-null.
        /// </summary>
        public static Dictionary<string, HashSet<DroppedItem>> idToDroppedItemsDict = new();

        [ShowMembersInInspector] public Item item;

        public double itemCount;
        /// <summary>
        /// Model's local Y, recorded on the first update that has a model. The bob is measured from
        /// this base, so offsets never build up from frame to frame.
        /// </summary>
        float? initialY;

        public string itemId => item?.id;

        [ShowMembersInInspector] public ConfigAccessor itemConfig => item?.config;

        public override string modelId => itemConfig?.modelId;

        public bool picked { get; private set; }

        public float enablePickupTime { get; set; }

        /// <summary>
        /// enablePickupTime starts at 0, so pickup is allowed at once unless a caller delays it.
        /// </summary>
        public bool pickupEnabled => Time.time >= enablePickupTime;

        protected override void Awake()
        {
            base.Awake();
            // Trigger sphere of radius 0.5, with its center offset 0.2 along local Z, used to
            // detect overlaps.
            var collider = this.GetOrAddComponent<SphereCollider>();
            collider.isTrigger = true;
            collider.center = new Vector3(0, 0, 0.2f);
            collider.radius = 0.5f;
            gameObject.layer = GameLayer.DroppedItem.index;
            enableUpdate = true;
        }

        public override void SetModel(string modelId)
        {
            base.SetModel(modelId);
            // Only sprite models get the world UI material. They are also raised 0.3 units.
            if (model != null && model.sr != null)
            {
                model.sr.sharedMaterial = Util.assetManager.Material.Get("worldUISprite");
                model.gameObject.layer = GameLayer.Effect.index;
                model.localPosition += Vector3.up * 0.3f;
                model.SetScaleFromPixelsPerUnit(1f);
            }
        }

        AudioId soundId =>
            itemId == ConfigIds.item_mpBank
                ? SoundIds.mp
                : itemId == ConfigIds.item_atkSpdBuff
                    ? SoundIds.attackSpeedBuff
                    : SoundIds.pickup;

        protected override void Init()
        {
            base.Init();
            disappearing = false;
        }

        void OnCreate()
        {
            if (itemId != null)
            {
                idToDroppedItemsDict.GetOrSetNew(itemId).Add(this);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            onAnyDestroy?.Invoke(this);
            if (itemId != null)
            {
                idToDroppedItemsDict.GetOrSetNew(itemId).Remove(this);
            }
        }

        public bool disappearing { get; private set; }

        public float localTime => Util.time - initTime;
        public float? autoDisappearDuration { get; set; }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            var loadedModel = model;
            if (loadedModel == null) return;

            // 淡入
            if (localTime < 1f)
            {
                // Mathf.Lerp clamps its t value. At localTime 0.25 the alpha is 0.5, and the alpha
                // reaches 1 at 0.5 seconds.
                model.color = Color.white.SetA(Mathf.Lerp(0f, 1f, localTime * 2f));
            }

            // 长时间没拾取后开始闪烁
            if (itemId == ConfigIds.item_moneyItem || autoDisappearDuration.HasValue)
            {
                // With no explicit duration the default is 40 seconds, so flashing starts after 35
                // seconds and the item burns out after 40. The disappearing flag makes sure the
                // effect is switched on only once.
                var duration = autoDisappearDuration.HasValue ? autoDisappearDuration.Value : 40f;
                if (localTime > duration - 5f && !disappearing)
                {
                    loadedModel.SetEnableDisappearEffect(true, 0.2f);
                    disappearing = true;
                }

                if (localTime > duration)
                {
                    DestroySelfWithBurnOutEffect();
                }
            }

            var initialY = this.initialY ?? (this.initialY = model.transform.localPosition.y).Value;
            // Y moves between base+0.2 and base+0.8, with a period of π seconds. Because it uses
            // Time.time, all dropped items bob in step.
            var newY = initialY + 0.5f + Mathf.Sin(Time.time * 2f) * 0.3f;
            model.transform.localPosition = model.transform.localPosition.SetY(newY);
        }

        public bool showNameUITextOnPickup { get; set; }

        public void PickupBy(Entity player)
        {
            picked = true;
            DestroySelf();
            var position2 = position + Vector3.up * 0.5f;
            // The icon flies from 0.5 above the item toward the player's center. The callback
            // returns null once the player is gone.
            ItemFlyEffect.Spawn(itemConfig.iconOrModelSprite, position2,
                () => player != null ? player.center : null
            );
            // The name text shows if either the config flag or the instance flag is set. It reads
            // as the icon and name, then "x", then the formatted count.
            if ((itemConfig?.showNameUITextOnPickup ?? false) || showNameUITextOnPickup)
            {
                WorldTextEffect.SpawnLimitRate(itemConfig.iconRichTextAndDisplayName + "x" + Util.FormatCount(itemCount),
                    Color.white, position2);
            }

             Util.PlaySoundWithRandomPitch(soundId);
        }

        public static DroppedItem Create(
            string itemId,
            double itemCount,
            Vector3 position,
            System.Action<DroppedItem> init = null)
        {
            return Create(Item.Create(itemId), itemCount, position, init);
        }

        public static DroppedItem Create(
            Item item,
            double itemCount,
            Vector3 position,
            System.Action<DroppedItem> init = null)
        {
            // The caller's init runs after the item, count and model are set, so it can override
            // them. OnCreate runs only after creation, because registration needs itemId.
            var res = Util.CreateEntity<DroppedItem>(ConfigIds.type_DroppedItem, position, ins =>
            {
                ins.item = item;
                ins.itemCount = itemCount;
                ins.SetModel(ins.modelId);
                init?.Invoke(ins);
            });
            res.OnCreate();
            return res;
        }
    }
}
