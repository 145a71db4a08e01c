/*
 * Collects, at Start, every SpriteRenderer on this object and its descendants whose sorting layer
 * is Entity, then forces those renderers onto the Effect layer each frame. RecoverSortingEntity
 * puts them back on Entity once and stops the per-frame update for good.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 让挂载的子物体（以及子物体的子物体）中所有设置为Entity层的Sprite改为Effect层  防止被恶魔领主的法术盖住
    /// 恶魔领主的飞翼的层级单独处理
    /// </summary>
    public class BossDemonLord_sortingFront : MonoBehaviour
    {
        /// <summary>
        /// Filled once at Start; renderers added or moved to Entity later are not tracked.
        /// </summary>
        List<SpriteRenderer> sr_list; // 要修改的sr层级列表
        bool isOver;

        // Use this for initialization
        void Start()
        {
            sr_list = new List<SpriteRenderer>();
            initSrList();
        }

        void Update()
        {
            if (isOver)
            {
                return;
            }

            // Reapplied every frame, so anything else moving these renderers back to Entity is
            // overridden until recovery.
            setSrToEffect();
        }

        void setSrToEffect()
        {
            for (int i = 0; i < sr_list.Count; i++)
            {
                sr_list[i].sortingLayerName = "Effect";
            }
        }

        public void RecoverSortingEntity()
        {
            RpcRecoverSorting();
        }

        void RpcRecoverSorting()
        {
            // isOver makes recovery one-shot; later calls do nothing.
            if (isOver)
            {
                return;
            }
            isOver = true;

            for (int i = 0; i < sr_list.Count; i++)
            {
                sr_list[i].sortingLayerName = "Entity";
            }

        }

        void initSrList()
        {
            getSr(transform);
        }

        /// <summary>
        /// Depth-first walk over the hierarchy, starting with this object itself.
        /// </summary>
        void getSr(Transform temp)
        {
            if (temp == null)
            {
                return;
            }
            SpriteRenderer temp_sr = temp.GetComponent<SpriteRenderer>();
            if (temp_sr != null)
            {
                if (temp_sr.sortingLayerName.Equals("Entity"))
                {
                    sr_list.Add(temp_sr);
                }
            }
            if (temp.childCount == 0)
            {
                return;
            }

            for (int i = 0; i < temp.childCount; i++)
            {
                getSr(temp.GetChild(i));
            }
        }
    }
}
