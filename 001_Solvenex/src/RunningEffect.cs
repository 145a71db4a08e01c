/*
 * Dust puff. Each init picks a random sprite, a uniform x/y scale and a random x/y velocity for
 * the "noumenon" child, and resets its colour and position. Each Update grows or shrinks the
 * child, lowers alpha by alpha_speed per second and drifts the root transform. Once alpha reaches
 * 0 or the x scale reaches 0, Update sets can_reues. Only veloci is saved beyond the base state.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class RunningEffect : Effect
    {
        //初始颜色
        public Color init_color;
        //最大最小尺寸
        public float max_size = 0.5f;
        public float min_size = 0.2f;
        //透明度下降速度
        public float alpha_speed = 1.0f;
        //几何中心大小随时间的变化速率
        public float size_speed = 0.2f;
        //是否大小方式会随时间变大
        public bool size_become_bigger = true;
        //随机尘土精灵，用于标素材
        public Sprite[] sprite_dust;
        //随机速度范围
        public Vector3 random_veloci;
        //运动速度
        private Vector3 veloci;

        private SpriteRenderer sr;
        //几何中心画面
        private Transform noumenon;
        private Vector3 noumenon_init_pos;


        protected override void Awake()
        {
            base.Awake();
            // The child's starting local position is recorded once here and written back in every
            // init.
            noumenon_init_pos = transform.Find("noumenon").localPosition;
        }
        public override void init()
        {
            base.init();
            //设置精灵，统一颜色，初始透明度不是固定为1
            int i = UnityEngine.Random.Range(0, sprite_dust.Length);
            Sprite rndSprite1 = sprite_dust[i];

            // noumenon and sr are found on the first init and reused on later ones.
            if (null == noumenon)
            {
                noumenon = transform.Find("noumenon");
            }
            if (null == sr)
            {
                sr = noumenon.GetComponent<SpriteRenderer>();
            }

            sr.sprite = rndSprite1;
            sr.color = init_color;

            //设置大小
            float scale = UnityEngine.Random.Range(min_size, max_size);
            Vector3 scaleLocal = Vector3.one;
            scaleLocal.x = scale;
            scaleLocal.y = scale;
            noumenon.localScale = scaleLocal;

            noumenon.localPosition = noumenon_init_pos;

            //初始速度
            veloci.x = UnityEngine.Random.Range(-random_veloci.x, random_veloci.x);
            veloci.y = UnityEngine.Random.Range(-random_veloci.y, random_veloci.y);
        }

        protected override void Update()
        {
            base.Update();

            // The puff animates while it is visible and has width; the x scale can reach 0 only in
            // the shrinking mode.
            if (sr.color.a > 0 && noumenon.localScale.x != 0)
            {
                //Alpha逐渐降低
                Color c = sr.color;
                c.a = 0;;
                float step = size_speed * Time.deltaTime;
                Vector3 s = noumenon.localScale;
                // When growing, scale rises by size_speed per second with no upper bound; at 0.2
                // per second a 0.3 puff reaches 0.5 after one second.
                if (size_become_bigger)
                {
                    s.x = s.x + step;
                    s.y = s.y + step;
                }
                else
                {
                    {
                        // When shrinking, each axis is clamped at 0, which then ends the animation
                        // through the x check above.
                        s.x = s.x - step;
                        if (s.x < 0)
                        {
                            s.x = 0;
                        }
                    }
                    {
                        s.y = s.y - step;
                        if (s.y < 0)
                        {
                            s.y = 0;
                        }
                    }
                }
                noumenon.localScale = s;

                //尺寸逐渐扩大直至变透明
                step = alpha_speed * Time.deltaTime;
                c = sr.color;
                c.a -= step;
                if (c.a < 0)
                {
                    c.a = 0;
                }
                sr.color = c;

                //运动
                Vector3 velociLocal = veloci * Time.deltaTime;
                Vector3 pos = transform.localPosition;
                pos.x += velociLocal.x;
                pos.y += velociLocal.y;
                transform.localPosition = pos;
            }
            else
            {
                // can_reues is set on the first frame after the fade or shrink ends.
                if (!can_reues)
                {
                    can_reues = true;
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            // veloci is random per init, so it is written out so the drift can be reproduced on
            // restore.
            saveDict.SetAttribute("veloci", veloci);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("veloci", ref veloci);
        }
    }

}
