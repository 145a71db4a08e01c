/*
 * Stone chip that hops, bounces and settles. SetupStone picks an upward speed, a drift vector and
 * a spin. Update applies gravity to the "noumenon" child's local height and bounces it at 0.02.
 * The root drifts and the child spins only while it is above 0.03. After two seconds, once the
 * stone is resting, stone and shadow fade together until can_reues is set. Start finds both
 * children before base.Start runs, and the motion values are saved and restored.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class SmallStoneEffect : Effect
    {
        private Vector3 stone_speed;
        private float stone_rotate_speed;
        private float stone_time;
        private float stone_y_speed;

        private Transform noumenon;

        private SpriteRenderer stone_sr;
        private SpriteRenderer shadow_sr;


        protected override void Start()
        {
            //基本属性设置
            noumenon = transform.Find("noumenon");
            stone_sr = noumenon.GetComponent<SpriteRenderer>();
            shadow_sr = transform.Find("shadow").GetComponent<SpriteRenderer>();

            base.Start();
        }
        public override void init()
        {
            base.init();
            //动态属性设置
            stone_sr.color = Color.white;
            shadow_sr.color = Color.white;
            SetupStone(2.5f);
        }

        public void SetupStone(float speed)
        {
            // For a speed of 2.5, the upward speed is 1.25–2.5. The drift is a point inside the
            // unit circle scaled by 0.83–2.5, and its length also becomes the spin rate.
            stone_y_speed = Random.Range(speed/2, speed);
            // insideUnitCircle gives x and y only, so z is 0 and the drift stays on the root's x/y
            // plane.
            stone_speed = Random.insideUnitCircle * Random.Range(speed / 3, speed);
            stone_rotate_speed = stone_speed.magnitude;
            stone_time = 2;
        }


        protected override void Update()
        {
            base.Update();
            if (can_reues)
                return;

            //y轴方向——重力，碰撞反弹+松谷化
            stone_y_speed += -10 * Time.deltaTime;
            Vector3 stoneLocalPos = noumenon.localPosition;
            stoneLocalPos.y += stone_y_speed * Time.deltaTime;
            //碰撞与轻量
            if (stoneLocalPos.y <= 0.02f)
            {
                // Bounce: the speed is scaled by 0.9, then reversed and halved, so landing at -2
                // leaves at +0.9; spin also drops by 20%.
                stone_y_speed *= 0.9f;
                stone_y_speed = -stone_y_speed * 0.5f;
                stoneLocalPos.y = 0.02f;
                stone_rotate_speed *= 0.8f;
            }
            noumenon.localPosition = stoneLocalPos;
            //XZ轴方向，Y轴没有碰撞
            if (stoneLocalPos.y > 0.03f)
            {
                //位移
                Vector3 p = transform.localPosition;
                p += stone_speed * Time.deltaTime;
                transform.localPosition = p;
                //旋转
                noumenon.Rotate(0, 0, -120 * stone_rotate_speed * Time.deltaTime);
            }

            stone_time -= Time.deltaTime;
            //过时消亡
            if (stone_time < 0 && stoneLocalPos.y < 0.1f && stone_y_speed < 0.2f)
            {
                Color c = stone_sr.color;
                c.a -= 1 * Time.deltaTime;
                stone_sr.color = c;
                shadow_sr.color = c;
                if (c.a <= 0)
                {
                    can_reues = true;
                    return;
                }
            }
            else if (stone_time < -10)
            {
                can_reues = true;
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("stone_speed", stone_speed);
            saveDict.SetAttribute("stone_rotate_speed", stone_rotate_speed);
            saveDict.SetAttribute("stone_time", stone_time);
            saveDict.SetAttribute("stone_y_speed", stone_y_speed);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            // These four values are the ones SetupStone randomizes, so restoring them resumes the
            // same flight.
            saveDict.TryGetAttribute("stone_speed", ref stone_speed);
            saveDict.TryGetAttribute("stone_rotate_speed", out stone_rotate_speed);
            saveDict.TryGetAttribute("stone_time", out stone_time);
            saveDict.TryGetAttribute("stone_y_speed", out stone_y_speed);
        }
    }
}
