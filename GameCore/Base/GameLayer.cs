/*
 * Wraps a Unity layer as either a single layer index, looked up by name, or a raw mask value, and
 * converts to int or LayerMask through implicit operators. value returns the raw mask when one is
 * set, otherwise the single bit for the index. CombinedLayer ORs several layers into one mask.
 */
using UnityEngine;

namespace GameCore
{
    public class GameLayer
    {
        /// <summary>
        /// Mask-only layers built with the private constructor: 0 has no bits set and -1 has all
        /// bits set; their index stays 0.
        /// </summary>
        public static GameLayer Nothing = new GameLayer{m_value = 0};
        public static GameLayer All = new GameLayer{m_value = -1};
        public static GameLayer Default = new GameLayer("Default");
        public static GameLayer UI = new GameLayer("UI");
        public static GameLayer DroppedItem = new GameLayer("DroppedItem");
        public static GameLayer Player = new GameLayer("Player");
        public static GameLayer Monster = new GameLayer("Monster");
        public static GameLayer EnvObject = new GameLayer("EnvObject");
        public static GameLayer Ground = new GameLayer("Ground");
        public static GameLayer Light = new GameLayer("Light");
        public static GameLayer Effect = new GameLayer("Effect");
        
        private readonly int m_index;
        /// <summary>
        /// Null means the mask comes from the index; it is set only for layers built as raw masks.
        /// </summary>
        private int? m_value;

        public GameLayer Remove(GameLayer layer)
        {
            // Clears the removed layer's bit from this mask and returns a new mask-only layer,
            // leaving this one unchanged. For example, All.Remove of a layer at index 5 sets every
            // bit except bit 5.
            return new GameLayer {m_value = value & (~(1 << layer.index))};
        }
        
        public int index => m_index;
        
        public int value => m_value ?? (1 << m_index);

        private GameLayer()
        {
        }

        public GameLayer(string layerName)
        {
            // The index is looked up once, when the instance is built; the static instances above
            // do this when the type initializes.
            m_index = LayerMask.NameToLayer(layerName);
        }
        
        public static LayerMask IndexToLayerMask(int index)
        {
            // Shifts 1 into a single-bit mask and converts it to LayerMask.
            return 1 << index;
        }

        public static implicit operator int(GameLayer gameLayer) => gameLayer.value;
        
        public static implicit operator LayerMask(GameLayer combine) => combine.value;
        
        public class CombinedLayer
        {
            public int value { get; private set; }

            public CombinedLayer(params GameLayer[] layers)
            {
                foreach (var layer in layers)
                {
                    // Each GameLayer converts to its int mask implicitly before the OR.
                    value |= layer;
                }
            }

            public bool Contains(int layer)
            {
                return ((LayerMask)this).ContainsFlag(layer);
            }

            public static implicit operator int(GameLayer.CombinedLayer combine) => combine.value;
            
            public static implicit operator LayerMask(GameLayer.CombinedLayer combine) => combine.value;
        }
    }
}
