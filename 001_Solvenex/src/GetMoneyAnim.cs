/*
 * Shows a picked-up coin on the UI canvas above its hero and turns it into flying coins or soul.
 * After ReUse, the object rises from the hero's body to an offset above it for 0.4 seconds. It
 * then converts to soul when the hero has a soul potion and the coin was not flagged. Otherwise it
 * spins once for 0.5 seconds and releases one GetMoneyFlyAnim per unit of value. Finishing goes
 * through DestroySelf, which parks the object off-screen, inactive and marked reusable for
 * CoinMgr's pool.
 */
using UnityEngine;
using System.Collections;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{

    
    public class GetMoneyAnim : MonoBehaviour
    {
        /// <summary>
        /// World-space offset above the body that the coin rises to; it is also held during the
        /// spin.
        /// </summary>
        private Vector3 move_to_head_offset_pos = new Vector3(0.7f, 0.9f, 0.0f);
        private float move_to_head_time = 0.4f;
        private float rotate_speed = 360.0f;
        private float rotate_time = 0.5f;
        private float timer;
        private bool move_to_head = true;
        /// <summary>
        /// Set by SetImage; the number of flying coins or soul points this coin yields.
        /// </summary>
        private int value = 1;
        private bool isRotate;
        /// <summary>
        /// Off-screen parking spot used while the object waits or sits in the pool.
        /// </summary>
        private Vector3 farPos = new Vector3(10000.0f, 10000.0f, 0.0f);
        private DDSystem ddSystem = null;
        [System.NonSerialized]
        public bool isGetBefore = false;  
        private Hero owner;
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
            // Stops after return to the pool; when the hero was destroyed before completing,
            // the coin is returned to the pool.
            if (isCanReuse)
            {
                return;
            }
            if (owner == null)
            {
                // A destroyed hero compares equal to null in Unity. Only the two Update-driven
                // phases end here. Once a coroutine has taken over, both flags are false and the
                // coroutine checks the owner itself.
                if (move_to_head || isRotate)
                {
                    DestroySelf();
                }
                return;
            }
            if (move_to_head)
            {
                timer += Time.deltaTime;
                if (timer >= move_to_head_time)
                {
                    // Coins flagged isGetBefore always take the flying path, even for a potion
                    // holder.
                    if (owner.isHadSoulPotion && !isGetBefore)
                    {
                        move_to_head = false;
                        StartCoroutine(BornSoulEffect());
                    }
                    else
                    {
                        timer = 0;
                        move_to_head = false;
                        isRotate = true;
                    }
                    return;
                }

                // Ease-out rise: at timer 0.2 of 0.4 the sine is about 0.71, so the coin sits
                // about 0.5 right of and 0.64 above the body.
                float offset_x = move_to_head_offset_pos.x * Mathf.Sin(timer / move_to_head_time * Mathf.PI / 2);
                float offset_y = move_to_head_offset_pos.y * Mathf.Sin(timer / move_to_head_time * Mathf.PI / 2);
                // The body position is re-read every frame so the coin follows a moving hero. The
                // world point goes through the main camera to screen space and back out through
                // the UI camera.
                Vector3 pos = owner.transform.Find("noumenon/body").position + new Vector3(offset_x, offset_y, 0f);

                Vector3 screen_pos = Camera.main.WorldToScreenPoint(pos);
                Vector3 ui_pos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(screen_pos);
                transform.position = ui_pos;
            }
            else if (isRotate)
            {
                timer += Time.deltaTime;
                if (timer >= rotate_time)
                {
                    timer = 0;
                    isRotate = false;
                    StartCoroutine(BornFlyCoin());
                    return;
                }

                // 360 times an eased 0-to-1 factor, so the coin makes one full turn about Y in 0.5
                // seconds.
                float y = rotate_speed*Mathf.Sin(timer/ rotate_time * Mathf.PI / 2);
                transform.localRotation = Quaternion.Euler(0, y, 0);

                Vector3 pos = owner.transform.Find("noumenon/body").position + move_to_head_offset_pos;
                Vector3 screen_pos = Camera.main.WorldToScreenPoint(pos);
                Vector3 ui_pos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(screen_pos);
                transform.position = ui_pos;
            }
        }


        public void SetImage(int value, Hero owner)
        {
            this.value = value;
            this.owner = owner;
        }


        private IEnumerator BornSoulEffect()
        {
            GameObject getsoulEffect = ddSystem.effectsMgr.getEffectByName("coinToSoulEffect");

            getsoulEffect.transform.parent = owner.NoumenonTransform;
            Vector3 pos = owner.transform.position;
            pos.y -= 0.1f;//怕被人物挡住
            getsoulEffect.transform.position = pos;
            // Hides this coin at once while the effect plays; the soul is credited after two
            // seconds.
            DelayDestroyCoin();
            yield return new WaitForSeconds(2.0f);

            //隔了2秒钟后，如果所有者已经死亡就直接结束
            if (owner == null)//owner目标死亡
            {
                yield break;
            }

            BagSystem bagsys = ddSystem.bagMgr.GetBagSystem(owner.NetId);
            if (bagsys != null)
            {
                // The money display is refreshed, and the value goes to soul instead of money.
                bagsys.UpdateMoney();
                StatisticsData.Instance.GetStatisticsPersonalData(owner.GetStatID()).pick_soul += value;
                bagsys.AddSoul(value);
            }
            DestroySelf();
        }

        private IEnumerator BornFlyCoin()
        {
            //若角色已死就直接结束
            if (owner == null)
            {
                yield break;
            }
            
            // One flying coin leaves every 0.1 seconds; with value 3 they leave at 0, 0.1 and 0.2
            // seconds. After the last one, this object is parked off-screen and waits 2 seconds,
            // longer than a flight, before the money display is refreshed.
            for (int i = 0; i < value; i++)
            {
                GetMoneyFlyAnim CoinObj = ddSystem.coinMgr.GetMoneyFlyAnimObj();

                CoinObj.transform.localPosition = transform.localPosition;
                CoinObj.Init(owner);
                if (i == (value - 1))
                {
                    transform.SetParent(ddSystem.coinMgr.transform);
                    transform.localPosition = farPos;
                    yield return new WaitForSeconds(2);

                    if (owner != null)
                    {
                        BagSystem bagsys = ddSystem.bagMgr.GetBagSystem(owner.NetId);
                        if (bagsys)
                        {
                            bagsys.UpdateMoney();
                        }
                    }
                    DestroySelf();
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

        }
        private void DelayDestroyCoin()
        {
            transform.localPosition = farPos;
            return;
        }

        [DoNotRename]
        private void DestroySelf()
        {
            // Reset for the pool; CoinMgr hands the object out again only once isCanReuse is true.
            isGetBefore = false;
            isCanReuse = true;
            owner = null;
            transform.SetParent(ddSystem.coinMgr.transform);
            transform.localPosition = farPos;
            transform.gameObject.SetActive(false);
        }
        public void ReUse()
        {
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            // Without a game canvas, nothing is reset.
            if (UIMgr.Instance.gameUICanvas == null)
            {
                return;
            }
            
            isCanReuse = false;
            transform.SetParent(UIMgr.Instance.gameUICanvas.transform);
            transform.SetAsFirstSibling();
            transform.localScale = Vector3.one;
            transform.gameObject.SetActive(true);
            isRotate = false;
            // Restarts from the rise phase with a zeroed timer.
            move_to_head = true;
            timer = 0.0f;
        }
    }
}
