/*
 * Moves one small coin across the game UI from where a GetMoneyAnim spun to the money icon in its
 * hero's status panel. The trip takes 0.5 seconds, and the coin spins and shrinks on the way. On
 * arrival it adds one coin of money on the client side and returns itself to CoinMgr's pool. Init
 * must run after ReUse and after the position is set, because it takes the current position as the
 * start.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class GetMoneyFlyAnim : MonoBehaviour
    {
        private float move_to_money_time = 0.5f;
        /// <summary>
        /// Starting spin factor; it eases down to 0 by the end of the spin.
        /// </summary>
        private float rotate_speed = 3600.0f;
        private float rotate_time = 0.5f;

        /// <summary>
        /// The coin shrinks by up to this fraction, ending at 0.6 scale.
        /// </summary>
        private float scale_offset = 0.4f;
        private float scale_time = 0.5f;


        private float chara_status_size = 450.0f;
        private Vector3 farPos = new Vector3(10000.0f, 10000.0f, 0.0f);
        private Vector3 move_to_money_offset_pos;

        private float timer;
        private Vector3 start_pos;
        /// <summary>
        /// Random per coin, from 0.8 to 1.5; it scales how fast the vertical part of the path
        /// completes.
        /// </summary>
        private float ratio;
        private bool move;
        private DDSystem ddSystem = null;
        [System.NonSerialized]
        public Hero owner;
        [System.NonSerialized]//通知客户端使用完毕，可以回收
        public bool isCanReuse;
        private void Start()
        {
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
        }

        private void Update()
        {
            if (isCanReuse)
            {
                return;
            }

            timer += Time.deltaTime;

            // After 0.5 seconds the coin is credited and pooled; no final position is written.
            if (timer >= move_to_money_time)
            {
                timer = move_to_money_time;
                EndAnim();
                return;
            }

            float ratio22 = 0;
            // Vertical progress: with ratio 1.5 at timer 0.2 it is 0.4 × 1.5 = 0.6, and it reaches
            // 1 at about 0.33 seconds, ahead of the horizontal part. With ratio 0.8 it lags until
            // 80% of the time, then switches to the plain time fraction.
            if (((timer <= 0.8f * move_to_money_time) || (ratio > 1)))
            {
                ratio22 = (timer / move_to_money_time) * ratio;
            }
            else if (ratio < 1)
            {
                ratio22 = (timer / move_to_money_time);
            }
            if (ratio22 >= 1)
            {
                ratio22 = 1;
            }

            float offset_x = move_to_money_offset_pos.x * Mathf.Sin(timer / move_to_money_time * Mathf.PI / 2);
            float offset_y = move_to_money_offset_pos.y * Mathf.Sin(ratio22 * Mathf.PI / 2);

            if (timer <= rotate_time)
            {
                // The Y rotation eases from 3600 at the start down to 0 at 0.5 seconds.
                float rotat_y = rotate_speed * Mathf.Cos(timer / rotate_time * Mathf.PI / 2);
                Quaternion qua = Quaternion.Euler(new Vector3(0, rotat_y, 0));
                transform.rotation = qua;
            }

            if (timer <= scale_time)
            {
                // Scale eases from 1 down to 0.6, for example about 0.72 at 0.25 seconds.
                float scale = -scale_offset * Mathf.Sin(timer / scale_time * Mathf.PI / 2);
                transform.localScale = new Vector3(1 + scale, 1 + scale, 1);
            }

            Vector3 offset_pos = new Vector3(offset_x, offset_y, 0.0f);
            transform.localPosition = start_pos + offset_pos;

        }

        private void EndAnim()
        {
            if (owner == null)//owner目标死亡
            {
                return;
            }
            BagSystem bagsys = ddSystem.bagMgr.GetBagSystem(owner.NetId);
            if (bagsys)
            {
                // Each flying coin adds one, so a coin worth 5 adds 5 on the client in five steps.
                bagsys.AddMoneyOnClient(1);
            }
            DestroySelf();
        }

        [DoNotRename]
        private void DestroySelf()
        {
            isCanReuse = true;
            owner = null;
            transform.SetParent(ddSystem.coinMgr.transform);
            transform.localPosition = farPos;
            transform.gameObject.SetActive(false);
        }
        public void Init(Hero h)
        {
            // Without the game UI there is no target, so the object is pooled at once.
            if (UIMgr.Instance == null || UIMgr.Instance.gameUI == null)
            {
                DestroySelf();
                return;
            }
            owner = h;
            start_pos = transform.localPosition;
            UICharacterStatus charaUi = UIMgr.Instance.gameUI.GetCharacterStatus(h.name);
            if (charaUi != null)
            {
                // Offset from the start to the money icon, which is found through the hero's name.
                move_to_money_offset_pos = charaUi.MoneyImage_pos() - start_pos;
            }
            ratio = Random.Range(0.8f, 1.5f);
        }
        public void ReUse()
        {
            if (ddSystem == null)
            {
                GameObject dd = GameObject.Find("system");
                if (dd != null)
                {
                    ddSystem = dd.GetComponent<DDSystem>();
                }
            }

            isCanReuse = false;
            transform.SetParent(UIMgr.Instance.gameUI.transform);
            transform.SetAsFirstSibling();
            transform.localScale = Vector3.one;
            transform.gameObject.SetActive(true);
            timer = 0.0f;
        }
    }

}
