using System;
using System.Collections;
using UnityEngine;

namespace GameCore {
    // what the field scripts of Lib_Unity/Lib.GameContent reach on their context
    public partial struct InitFieldContext {
        public string key => fieldId;

        // a list field's value (its ids, see VarUtil.ConvertAll)
        public Var<GroupedStringList> stringListVar => groupedStringListVar;

        /// <summary>
        /// The item the field is on: the item itself, or the character's own item.
        /// </summary>
        public Item ownerItemOrNull => selfObject as Item ?? (selfObject as Character)?.selfItem;

        /// <summary>
        /// The equipped field itself, or the field of the owner item with this id.
        /// </summary>
        public EquippedField itemEquipField => selfObject as EquippedField ?? ownerItemOrNull?.GetEquippedField(fieldId);

        /// <summary>
        /// Runs the action every 'frames' frames while the self object lives.
        /// </summary>
        public Coroutine StartWaitForFramesLoop(int frames, Action action) {
            return (selfObject as MonoBehaviour)?.StartCoroutine(Loop());

            IEnumerator Loop() {
                while (true)
                    yield return CoroutineExtension.WaitForFrames(frames, action);
            }
        }
    }
}
