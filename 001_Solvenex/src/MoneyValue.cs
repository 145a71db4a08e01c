/*
 * Shows a floating money-change label for a world object on the UI canvas. Init plays a drop-money
 * effect under the target's noumenon child, maps the target's world position through the main
 * camera to screen space and then through the UI camera into UI space, picks a left or right
 * animation, and sets the signed text. While a target is set, Update repeats the same mapping each
 * frame so the label follows it. DestroySelf clears the target and deactivates the parent object.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;
namespace Solvenex {
    public class MoneyValue : MonoBehaviour {
        DDSystem ddSystem;
        public Transform target;
        void Awake()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }
        // Update is called once per frame
        void Update () {
            if(null != target)
            {
                //需要将世界坐标转为屏幕坐标，然后再转为UGUI世界坐标，  
                Vector3 pos = Camera.main.WorldToScreenPoint(target.position);
                Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);
                transform.parent.position = worldPos;
            }
        }
   
        public void Init(int money_value, int dir, Transform target)
        {
            this.target = target;
            Vector3 pos = target.position;
            GameObject drop_money_effect = ddSystem.effectsMgr.getEffectByName("dropMoney_effect");
            drop_money_effect.transform.parent = target.Find("noumenon");
            drop_money_effect.transform.position = target.position;
            pos = Camera.main.WorldToScreenPoint(pos); //需要将世界坐标转为屏幕坐标，然后再转为UGUI世界坐标，  
            Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);
            worldPos.z = 0;
            transform.parent.position = worldPos;
            Animator new_animator = GetComponent<Animator>();
            if (dir > 0)
            {
                new_animator.Play("drop_money_right",0,0);
            }
            else
            {
                new_animator.Play("drop_money_left",0,0);
            }
            if (money_value > 0)
            {
                transform.GetComponent<UnityEngine.UI.Text>().text = "+$" + money_value;
            }
            else
            {
                // Negative values are negated so the text reads -$5 rather than -$-5; a value of 0
                // also takes this branch and shows -$0.
                transform.GetComponent<UnityEngine.UI.Text>().text = "-$" + (-money_value);
            }
           
        }

        [DoNotRename]
        public void DestroySelf()
        {
            target = null;
            transform.parent.gameObject.SetActive(false);
        }
    }
}
