using System.Linq;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// The world of the running game, as the field scripts reach it.
    /// </summary>
    public class GameWorld
    {
        public static readonly GameWorld main = new GameWorld();

        public PrefabStocks prefabStocks { get; } = new PrefabStocks();

        public GameRandomizer randomizer { get; } = new GameRandomizer();

        public Inventory playerInventoryProxy => Util.playerCharacter?.inventory;
    }

    // the prefabs the world hands out, pooled by the PoolManager
    public class PrefabStocks
    {
        // the light prefabs of the data (Misc assets with a Light2D), else the plain light of the runtime prefabs
        public PrefabStock<Light2D>[] lights
        {
            get
            {
                var assets = Util.assetManager;
                var list = assets?.Misc.GetAll<GameObject>().Select(x => x ? x.GetComponent<Light2D>() : null).Where(x => x != null).ToList();
                if (list.IsNullOrEmpty() && assets != null) list = new() { assets.runtimePrefabGroup.FindOrCreateChild("Misc").FindOrCreateChild<Light2D>("light") };
                return list?.Select(x => new PrefabStock<Light2D>(x)).ToArray() ?? new PrefabStock<Light2D>[0];
            }
        }
    }

    public class PrefabStock<T> where T : Component
    {
        readonly T prefab;

        public PrefabStock(T prefab)
        {
            this.prefab = prefab;
        }

        public T Spawn(Transform parent = null) => prefab ? prefab.transform.Spawn(parent)?.GetComponent<T>() : null;
    }

    // the game's seeded random (the run's seed, a sequence per stage) and what the field scripts draw with it
    public class GameRandomizer
    {
        public System.Random random => Util.GetOrCreateRandomForStage(nameof(GameRandomizer));

        // the item of the id, or one drawn from the pool of that id, with an affix drawn for it
        public Item GenerateItemWithFieldsAndLevel(string idOrPoolId)
        {
            var random = this.random;
            var config = Util.GetConfigRandomInPoolOrSelf(idOrPoolId, null, random);
            if (config == null) return null;
            var affix = Util.GetConfigRandomInPool(ConfigIds.type_Affix, x => x.CanAffixAddToItem(config), random);
            return Item.CreateWithAffix(config.id, affix?.id, random.Next());
        }
    }
}
