/*
 * Shows elemental enchantment visuals on a weapon. WeaponImbueOn activates the particle object for
 * one element, tints the weapon sprite's material and starts fading in an overlay sprite.
 * WeaponImbueOff resets the tint, starts the fade-out and stops the particles. Update drives both
 * fades, keeps the overlay active only while its alpha is above zero, and deactivates stopped
 * particle systems once they have no live particles. The open and close flags are shared state,
 * and each call sets one and clears the other.
 */
using System.Collections.Generic;

using UnityEngine;


namespace Solvenex
{
    /// <summary>
    /// 武器附魔效果
    /// </summary>
    public class WeaponImbue : MonoBehaviour
    {
        /// <summary>
        /// The fire imbue.
        /// </summary>
        public GameObject fire_imbue;

        /// <summary>
        /// The ice imbue.
        /// </summary>
        public GameObject ice_imbue;

        /// <summary>
        /// The poison imbue.
        /// </summary>
        public GameObject poison_imbue;

        /// <summary>
        /// The electricity imbue.
        /// </summary>
        public GameObject electricity_imbue;


        /// <summary>
        /// 这里面的粒子特效等待生命周期结束后进入未激活状态（预防突然消失）
        /// </summary>
        List<ParticleSystem> ps_wait_to_unactive;

        /// <summary>
        /// 武器具体的sr
        /// </summary>
        SpriteRenderer noumenon_sr;


        /// <summary>
        /// imbue富集效果 sr
        /// </summary>
        SpriteRenderer imbue_sr;

        /// <summary>
        /// 为真  意味着要开启 imbue_sr 激活
        /// </summary>
        bool isToOpenImbueSr;

        /// <summary>
        /// 为真  意味着要关闭 imbue_sr 激活
        /// </summary>
        bool isToCloseImbueSr;

        /// <summary>
        /// 延迟关闭Imbue-sr计时器
        /// </summary>
        float delay_close_imbueSr_timer;


        // Use this for initialization
        void Start()
        {
            ps_wait_to_unactive = new List<ParticleSystem>();
            // The child "noumenon" is required; the "noumenon/imbue_effect" overlay is optional
            // and may stay null.
            noumenon_sr = transform.Find("noumenon").GetComponent<SpriteRenderer>();

            if (null != transform.Find("noumenon/imbue_effect"))
                imbue_sr = transform.Find("noumenon/imbue_effect").GetComponent<SpriteRenderer>();

            if (null != imbue_sr)
            {
                // Starts hidden and fully transparent, so the first WeaponImbueOn fades it in from
                // zero.
                imbue_sr.gameObject.SetActive(false);
                imbue_sr.color = Color.clear;
            }
        }


        // Update is called once per frame
        void Update()
        {
            // With no overlay sprite, Update stops here, which also skips the particle recycling
            // below.
            if (null == imbue_sr)
                return;

            // Visibility follows alpha: the overlay object is on only while a fade has left some
            // opacity.
            if (imbue_sr.color.a > 0)
            {
                imbue_sr.gameObject.SetActive(true);
            }
            else
                imbue_sr.gameObject.SetActive(false);


            // 每帧更新等待到回收的粒子系统
            if (ps_wait_to_unactive.Count > 0)
            {
                // At most one particle system is deactivated per frame; several stopped at once
                // are cleared over successive frames.
                ParticleSystem cur_shou_unactive_ps = null;

                foreach (var cur_ps in ps_wait_to_unactive)
                {
                    // particleCount reaches 0 only after every emitted particle has ended its
                    // lifetime, since Stop lets live particles finish.
                    if (cur_ps.particleCount == 0)
                    {
                        cur_shou_unactive_ps = cur_ps;
                        break;
                    }
                }

                // 如果找到了能回收的
                if (null != cur_shou_unactive_ps)
                {
                    ps_wait_to_unactive.Remove(cur_shou_unactive_ps);
                    cur_shou_unactive_ps.gameObject.SetActive(false);
                }
            }




            // 调整 imbue_sr
            if (isToCloseImbueSr)
            {
                if(null != imbue_sr)
                {
                    Color cur_c = imbue_sr.color;
                    // The fade-out runs at one alpha unit per second, so full opacity takes about
                    // 1 second to clear.
                    cur_c.a -= Time.deltaTime;
                    imbue_sr.color = cur_c;

                    if( cur_c.a <= 0)
                    {
                        isToCloseImbueSr = false;
                    }
                }
            }


            if (isToOpenImbueSr)
            {
                if(null != imbue_sr)
                {
                    Color cur_c = imbue_sr.color;
                    // The fade-in runs at twice that rate, from 0 to 1 in about 0.5 seconds: for
                    // example, 30 frames at 60 fps with deltaTime near 0.0167.
                    cur_c.a += Time.deltaTime * 2.0f;
                    imbue_sr.color = cur_c;
                    if (cur_c.a >= 1)
                    {
                        isToOpenImbueSr = false;
                    }
                }
            }


        }// end func Update.



        /// <summary>
        /// Values run from 0 to 3; WeaponImbueOffAll walks all of them through Enum.GetValues.
        /// </summary>
        public enum WeaponImbueType
        {
            fire = 0,
            ice= 1,
            poison=2,
            electricity=3,
        }



        public void WeaponImbueOn(WeaponImbueType type)
        {
            GameObject go = null;

            // Each case sets the overlay color with alpha 0 even when the element's particle
            // object is unassigned, but only an assigned one starts the fade-in.
            Color imbue_c = Color.clear;

            switch (type)
            {
                case WeaponImbueType.fire:
                    go = fire_imbue;

                    // The shader vector _lightVector is set only when both the element object and
                    // the weapon sprite exist; WeaponImbueOff restores it to (1, 1, 1).
                    if( null!= go && null != noumenon_sr)
                        noumenon_sr.material.SetVector("_lightVector", new Vector4(1.4f, 1.0f, 1.0f));

                    imbue_c.r = 1;
                    imbue_c.g = 0.4f;
                    imbue_c.b = 0;
                    imbue_c.a = 0;
                    if (null != imbue_sr)
                        imbue_sr.color = imbue_c;
                    break;
                case WeaponImbueType.ice:
                    go = ice_imbue;

                    if (null != go && null != noumenon_sr)
                        noumenon_sr.material.SetVector("_lightVector", new Vector4(1.0f, 1.2f,1.4f));

                    imbue_c.r = 0.6f;
                    imbue_c.g = 0.8f;
                    imbue_c.b = 1.0f;
                    imbue_c.a = 0;
                    if (null != imbue_sr)
                        imbue_sr.color = imbue_c;
                    break;
                case WeaponImbueType.poison:
                    go = poison_imbue;

                    if (null != go && null != noumenon_sr)
                        noumenon_sr.material.SetVector("_lightVector", new Vector4(1.0f, 1.4f,1.0f));

                    imbue_c.r = 0.23f;
                    imbue_c.g = 1f;
                    imbue_c.b = 0.23f;
                    imbue_c.a = 0;
                    if (null != imbue_sr)
                        imbue_sr.color = imbue_c;
                    break;
                case WeaponImbueType.electricity:
                    go = electricity_imbue;

                    if (null != go && null != noumenon_sr)
                        noumenon_sr.material.SetVector("_lightVector", new Vector4(1.2f, 1.0f,1.4f));

                    imbue_c.r= 0.47f;
                    imbue_c.g = 0.2f;
                    imbue_c.b = 1f;
                    imbue_c.a = 0;
                    if (null != imbue_sr)
                        imbue_sr.color = imbue_c;
                    break;
            }

            // An unassigned element object leaves the fade flags untouched and plays no particles.
            if (null == go)
                return;


            // 开启富集动画
            isToCloseImbueSr = false;
            // Clearing the close flag stops a running fade-out from working against the fade-in in
            // Update.
            isToOpenImbueSr = true;

            go.SetActive(true);

            // 开启粒子特效
            ParticleSystem ps = go.GetComponent<ParticleSystem>();
            if (null != ps)
            {
                ps.Play();
                // 重新触发main
                ps.startLifetime = ps.startLifetime;
            }
        }


        public void WeaponImbueOff(WeaponImbueType type)
        {
            GameObject go = null;

            switch (type)
            {
                case WeaponImbueType.fire:
                    go = fire_imbue;
                    break;
                case WeaponImbueType.ice:
                    go = ice_imbue;
                    break;
                case WeaponImbueType.poison:
                    go = poison_imbue;
                    break;
                case WeaponImbueType.electricity:
                    go = electricity_imbue;
                    break;
            }

            // Off for an unassigned element returns before touching the tint or the fade, so
            // WeaponImbueOffAll only affects assigned elements.
            if (null == go)
                return;


            if (null != noumenon_sr)
                noumenon_sr.material.SetVector("_lightVector", new Vector4(1.0f, 1.0f,1.0f));

            // 关闭富集动画
            isToCloseImbueSr = true;
            // Setting the close flag makes Update lower alpha until it reaches 0, after which the
            // overlay is deactivated.
            isToOpenImbueSr = false;

            // The object itself stays active; Update deactivates it once its particles are gone.
            ParticleSystem ps = go.GetComponent<ParticleSystem>();
            ps.Stop();

            // 等待到回收条件再回收
            ps_wait_to_unactive.Add(ps);
        }


        public void WeaponImbueOffAll()
        {
            var types = System.Enum.GetValues(typeof(WeaponImbueType));

            foreach (WeaponImbueType ee in types)
            {
                WeaponImbueOff(ee);
            }


            // The overlay is hidden immediately; Update re-evaluates its visibility from the alpha
            // on each later frame.
            if (null != imbue_sr)
                imbue_sr.gameObject.SetActive(false);
        }

    }// end class define.
}
