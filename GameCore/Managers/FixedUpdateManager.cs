/*
 * Runs OnFixedUpdate on every registered IFixedUpdate once per physics step from a single
 * component, so the callbacks share one Unity FixedUpdate. Entries that are null or destroyed
 * Unity objects are dropped as they are met. An exception from one callback is logged and the loop
 * goes on to the next. main is set in Awake.
 */
namespace GameCore {
    using System;
    using UnityEngine;

    /// <summary>
    /// 统一管理物理更新的管理器
    /// </summary>
    public class FixedUpdateManager : Singleton<FixedUpdateManager>  {

        public static FixedUpdateManager main { get; private set; }


        public FastList<IFixedUpdate> updates = new FastList<IFixedUpdate>();

        void Awake() {
            main = this;
        }


        void FixedUpdate() {
            for(int i=0;i<updates.Count;i++) {
                var update = updates[i];

                //如果拿出来之后如果为UnityEngine.Object
                //null在typeof(IUpdate)转化下会变成非null的值
                //因此需要弄清楚其类型

                if(update == null) {
                    Remove(update);
                    // Steps the index back so the same slot is read again after removal instead of
                    // skipping the next entry.
                    --i;
                }else {
                    if(update is UnityEngine.Object obj && obj == null) {
                        Remove(update);
                        --i;
                        continue;
                    }
                    
                    try {
                        update.OnFixedUpdate();
                    } catch(Exception ex) {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates are ignored, so a listener registered twice still runs once per step.
        /// </summary>
        public void Add(IFixedUpdate update) {
            if(Contains(update)) {
                return;
            }
            updates.Add(update);
        }

        public void Remove(IFixedUpdate update) {
            updates.Remove(update);
        }

        public bool Contains(IFixedUpdate update) {
            return updates.Contains(update);
        }
    }
}
