using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        // the item's world model made under parent with its component T (the light scripts link it back to the item)
        public T CreateModelAndSetAsMaster<T>(Transform parent) where T : Component
        {
            var instance = model.CloneGameObjectAsChild(parent, true);
            return instance ? instance.GetOrAddComponent<T>() : null;
        }

        // the item's world model in the stage, where the player stands
        public Transform CreateModelAndSetAsMaster()
        {
            var instance = CreateModelAndSetAsMaster<Transform>(Util.stage?.entityGroup);
            if (instance && Util.playerCharacter) instance.position = Util.playerCharacter.position;
            return instance;
        }
    }
}
