/*
 * Lays out a scrolling carousel in which each child of pointGroup is a fixed slot, and one prefab
 * clone per slot slides between neighbouring slots. Refresh rebuilds the clones. Every Update
 * eases time toward selectedIndex and calls UpdateInstances, which positions, scales, orders and
 * tints the clones from the slots and tells refreshItem which item each clone shows. Select and
 * its helpers only change selectedIndex, and the motion follows over later frames.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace GameCore
{
    /// <summary>
    /// UI相册，用于同屏播放多个动画
    /// </summary>
    [ExecuteAlways]
    public class UIAlbumView : AgsBehaviour
    {
        /// <summary>
        /// 实例预制件
        /// </summary>
        public Transform prefab;

        /// <summary>
        /// 实例组
        /// </summary>
        public Transform instanceGroup;

        /// <summary>
        /// 信息点组
        /// </summary>
        public Transform pointGroup;

        /// <summary>
        /// 项目数量
        /// </summary>
        public int itemCount;

        /// <summary>
        /// 刷新项目
        /// </summary>
        public Action<Transform, int> refreshItem;

        /// <summary>
        /// 选择
        /// </summary>
        public int selectedIndex;

        /// <summary>
        /// 支撑平台
        /// </summary>
        public Transform chassis;

        /// <summary>
        /// 当前时间（由选中的项目数量常识控制）
        /// </summary>
        public float time { get; private set; }

        private Transform[] instances;

        private Transform[] points;

        private int pointCount => pointGroup ? pointGroup.childCount : 0;

        private float halfPointCount => pointCount / 2f;

        #region 逻辑函数
        private void RecreateInstances()
        {
            CachePoints();
            instanceGroup.DestroyImmediateChildren();
            // The prefab is hidden so only its clones appear; the clones are flagged DontSave and
            // are destroyed again in OnDisable.
            prefab.SetActive(false);
            instances = pointGroup.GetChildren().Select(x =>
            {
                var result = prefab.CloneGameObjectAsChild(instanceGroup, true);
                result.gameObject.hideFlags = HideFlags.DontSave;
                result.SetActive(true);
                return result;
            }).ToArray();
        }

        private void CachePoints()
        {
            points = pointGroup.GetChildren().ToArray();
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDisable()
        {
            // 注意：不要在OnDestroy中销毁物体
            instanceGroup.DestroyImmediateChildren();
        }
        [Button]
        public void Refresh()
        {
            if (instanceGroup == null)
            {
                return;
            }

            if (pointGroup == null)
            {
                return;
            }

            if (prefab == null)
            {
                return;
            }
            CachePoints();
            RecreateInstances();
            UpdateInstances();
        }

        /// <summary>
        /// instance索引到层级索引的映射
        /// </summary>

        private Dictionary<int, int> instanceIndexToSiblingIndex = new Dictionary<int, int>();
        private void UpdateInstances()
        {
            instanceIndexToSiblingIndex.Clear();
            for (int i = 0; i < instances.Length; i++)
            {
                var instance = instances[i];
                var p1 = points.Elem(i);
                var p2 = points.Elem(i + 1);
                // t is 1 when time is whole, which puts clone i on slot i+1. It falls toward 0 as
                // time nears the next integer, sliding the clone back toward slot i. At that
                // integer the clone jumps forward again while its item index rises by one, so the
                // scroll looks continuous.
                var t = 1 - (time % 1);
                instance.name = i.ToString();

                // 插值位置
                instance.position = p2 != null ? Vector3.Lerp(p1.position, p2.position, t) : p1.position;

                // 插值缩放
                instance.localScale = p2 != null ? Vector3.Lerp(p1.localScale, p2.localScale, t) : p1.localScale;

                // 插值层级
                var c1 = p1 != null ? p1.GetComponent<Canvas>() : null;
                var c2 = p2 != null ? p2.GetComponent<Canvas>() : null;
                // The Canvas sortingOrder values of the two slots are blended and rounded, and the
                // result is later used as this clone's sibling index.
                int sibling = c2 != null ? (int)Mathf.Round(Mathf.Lerp(c1.sortingOrder, c2.sortingOrder, t)) : c1.sortingOrder;
                instanceIndexToSiblingIndex.Add(i, sibling);

                // 颜色组插值
                var ic1 = instance.GetComponent<ImageColorGroup>();
                var tc1 = p1.GetComponent<ImageColorGroup>()?.time;
                var tc2 = p2?.GetComponent<ImageColorGroup>()?.time;
                if (ic1 != null && tc1 != null)
                {
                    // This only applies when both the clone and slot i have an ImageColorGroup;
                    // when the next slot has none, the clone copies slot i's value.
                    ic1.time = tc2 != null ? Mathf.Lerp(tc1.Value, tc2.Value, t) : tc1.Value;
                }

                // 刷新选项
                refreshItem?.Invoke(instance, InstanceIndexToItemIndex(i + 1));
            }

            // 根据Sibling索引设置层级
            foreach (var kv in instanceIndexToSiblingIndex.OrderByDescending(x => x.Value))
            {
                instances[kv.Key].SetSiblingIndex(kv.Value);
            }
        }
        private void Update()
        {
            // 时间插值
            var target = selectedIndex;
            // This easing ignores the time scale; at 60 fps each frame closes about a sixth of the
            // remaining gap.
            time = Mathf.Lerp(time, target, Time.unscaledDeltaTime * 10);
            UpdateInstances();

            // 更新支撑平台
            if (chassis != null)
            {
                // The chassis turns -45 degrees around Z per unit of time.
                chassis.localEulerAngles = chassis.localEulerAngles.SetZ(-time * 45);
            }

            // The snap happens after the layout and ends the easing once time is within 0.001, so
            // the next frame lays out at exactly the selected index.
            if (Mathf.Abs(target - time) <= 1e-3f)
            {
                time = target;
            }
        }

        private int InstanceIndexToItemIndex(int pointIndex)
        {
            return pointIndex + (int)time - (int)halfPointCount;
        }

        [Button]
        public void SelectPrev()
        {
            Select(selectedIndex - 1);
        }

        [Button]
        public void SelectNext()
        {
            Select(selectedIndex + 1);
        }

        public void SelectDelta(int v)
        {
            Select(selectedIndex + v);
        }

        public void Select(int index)
        {
            selectedIndex = index;
            // The index is clamped to 0..itemCount-1, so stepping past either end stays on the
            // first or last item.
            selectedIndex = Mathf.Clamp(selectedIndex, 0, itemCount - 1);
        }

        #endregion

        #region Gizmos

        private void OnDrawGizmos()
        {
            if (points == null)
            {
                CachePoints();
            }

            if (points == null)
            {
                return;
            }

            for (int i = 0; i < points.Length; i++)
            {
                var p = points.Elem(i);
                var p0 = i > 0 ? points.Elem(i - 1) : null;
                if (p0 != null)
                {
                    Debug.DrawLine(p.position, p0.position);
                }

                Gizmos.DrawSphere(p.position, p.localScale.x * 0.2f);
            }

            // Calling Update from the gizmo pass keeps the easing and the layout running in the
            // editor whenever gizmos are drawn.
            Update();
        }
        #endregion
    }
}
