/*
 * Runs OnUpdate on every registered IUpdate each frame from one component instead of one Update
 * per object. Entries that are null or destroyed Unity objects are removed while the list is
 * walked. An exception from one callback is logged so that the others in the same frame still run.
 * main is set in Awake.
 */
namespace GameCore {
    using System;
    using UnityEngine;

    /// <summary>
    /// 统一管理Update的管理器
    /// </summary>
    public class UpdateManager : Singleton<UpdateManager>  {
        
        public static UpdateManager main { get; private set; }

        public FastList<IUpdate> updates = new FastList<IUpdate>();

        void Awake() {
            main = this;
        }

        void Update() {
            for(int i=0;i<updates.Count;i++) {
                var update = updates[i];

                //如果拿出来之后如果为UnityEngine.Object
                //null在typeof(IUpdate)转化下会变成非null的值
                //因此需要弄清楚其类型

                if(update == null) {
                    Remove(update);
                    // Moves the index back one after removal, so the entry now at this slot is
                    // still visited this frame.
                    --i;
                }else {
                    if(update is UnityEngine.Object obj && obj == null) {
                        Remove(update);
                        --i;
                        continue;
                    }

                    try {
                        update.OnUpdate();
                    } catch(Exception ex) {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adding an entry already in the list does nothing, so each listener is called at most
        /// once per frame.
        /// </summary>
        public void Add(IUpdate update) {
            if(Contains(update)) {
                return;
            }
            updates.Add(update);
        }

        public void Remove(IUpdate update) {
            updates.Remove(update);
        }

        public bool Contains(IUpdate jobUpdate) {
            return updates.Contains(jobUpdate);
        }
    }
}
