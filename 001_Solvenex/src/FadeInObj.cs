/*
 * Fades in every child SpriteRenderer found at Start by setting alpha from the elapsed share of
 * fade_time, then leaves the colours alone.
 */
using UnityEngine;

namespace Solvenex
{
    public class FadeInObj : MonoBehaviour {

        public float fade_time;
        //子节点spriteRender集合
        private SpriteRenderer[] sr_list;
        //当前计时
        private float timer;

        void Start()
        {
            //获得子节点组件
            sr_list = GetComponentsInChildren<SpriteRenderer>();
        }

        void LateUpdate()
        {
            //计时器操作
            if (timer >= fade_time)
                return;

            //淡入操作
            timer += Time.deltaTime;
            for (int i = 0; i < sr_list.Length; i++)
            {
                Color color = sr_list[i].color;
                // For example, 0.5 s into a 2 s fade gives 0.25. A fade_time of 0 or less returns
                // before any colour change.
                color.a = timer / fade_time;
                if (color.a > 1)
                    color.a = 1;

                sr_list[i].color = color;
            }
        }
    }
}
