/*
 * Drives the revive prompt that floats over one downed hero. ShowTips puts a bobbing arrow above
 * the hero. StartRevive or ShowRevive switches to a progress bar whose arrow sweeps across over
 * revive_time, with a randomly placed active window marking the good zone. GetReveiveResult turns
 * the arrow's position at that moment into a health fraction. Each frame, Update keeps both panels
 * above the hero by projecting its position through the main camera and back through the UI
 * camera.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class ReviveUI : MonoBehaviour
    {
        public GameObject activeArea;
        public GameObject stateArrow;

        /// <summary>
        /// The arrow starts at x = -95 and moves progress_length units, so it reaches x = 87 when
        /// progress hits 1.
        /// </summary>
        Vector3 arrow_startPos = new Vector3(-95,46,0);
        float progress_length = 182;

        /// <summary>
        /// At normal speed a full bar takes 5 s. With the saver's emergency medical kit, progress
        /// advances 1.5 times as fast, taking about 3.3 s.
        /// </summary>
        float revive_time = 5f;//单次拯救时间
        float revive_timer = 0;
        /// <summary>
        /// The centre of the active window is drawn from the range 0.6 to 0.8 of the bar. The
        /// window extends activeArea_offset on each side, so it is 0.4 wide.
        /// </summary>
        Vector2 activeArea_size = new Vector2(0.6f,0.8f);
        float activeArea_offset = 0.2f;
        bool isSaving = false;
        public bool IsSaving
        {
            get{return isSaving;}
        }
        Vector2 active_range;
        Transform tips_ui;
        Transform saving_ui;
        Transform tipsArrow;
        Hero saver;
        Hero beSaver;

        /// <summary>
        /// Panels are hidden by moving them to this position rather than by deactivating them.
        /// </summary>
        Vector3 farPos = new Vector3(-10000,-10000,0);

        bool isShowTips = false;
        float tips_timer;

        bool isShowEffect = false;

        [System.NonSerialized]
        public int calcul_seed;

        private float revive_max_hp_percent = 0.5f;

        // Start is called before the first frame update
        void Start()
        {
            Init();
        }

        void Init()
        {
            // Children are looked up only once, even though Init is called again from several
            // entry points.
            if(tips_ui == null){
                tips_ui = transform.Find("tips_ui");
            }
            if(saving_ui == null){
                saving_ui = transform.Find("saving_ui");
            }
            if(tipsArrow == null){
                tipsArrow = tips_ui.Find("arrow");
            }
            // Every Init call deactivates the object, so ReviveSucceed leaves it hidden and
            // ShowTips reactivates it straight after.
            gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            if(beSaver != null && !beSaver.IsDie && isShowTips){
                HideTips();
            }
            if(isShowTips){
                UpdateTips();
            }
            if(isSaving){
                UpdatePos();
            }
        }

        public void SetBeSaver(Hero s){
            beSaver = s;

            Color c = Color.white;
            if(GameSettingMgr.singleton.player_num > 1){
                // The outline colour shows which player is down. An index outside 0–3 leaves it
                // white, and single-player always uses white.
                switch(s.PlayerIndex){
                    case 0:
                        c = new Color(1,0.235f,0.235f,1);
                        break;
                    case 1:
                        c = new Color(0.317f,0.404f,1,1);
                        break;
                    case 2:
                        c = new Color(1,0.882f,0,1);
                        break;
                    case 3:
                        c = new Color(0.0745f,1,0,1);
                        break;
                }
            }else{
                c = new Color(1,1,1,1);
            }
            
            SpriteOutline so = GetComponentInChildren<SpriteOutline>();
            so.outlineColor = c;
            so.SetOutline();
        }

        void UpdateTips()
        {
            if(beSaver == null){
                HideTips();
                return;
            }
            Vector3 screenPos = beSaver.transform.localPosition;
            screenPos.y += 1.5f;
            Vector3 pos = Camera.main.WorldToScreenPoint(screenPos);//得到摄像机下的角位置
            Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);//通过ui相机得到这个像素点的世界坐标
            tips_ui.transform.position = worldPos;

            tips_timer += Time.deltaTime;

            Vector3 tips_arrowPos = Vector3.zero;
            // The arrow bobs with an amplitude of 5 and a period of 0.4 s, since the sine argument
            // grows by 2π every 0.4 s.
            float tips_offset_y = Mathf.Sin(tips_timer/0.2f * Mathf.PI) * 5;
            tips_arrowPos.y += tips_offset_y;
            tipsArrow.transform.localPosition = tips_arrowPos;
        }

        void UpdatePos()
        {
            if(beSaver == null){
                ReviveSucceed();
                return;
            }
            revive_timer += Time.deltaTime;

            // Example: after 2.5 s without a kit, progress is 0.5 and the arrow sits at x = -95 +
            // 0.5·182 = -4.
            float revive_progress = (revive_timer / revive_time);

            Vector3 arrowPos = arrow_startPos;
            arrowPos.x += revive_progress * progress_length;
            float offset_y = Mathf.Sin(revive_timer/0.2f * Mathf.PI) * 5;
            arrowPos.y += offset_y;
            stateArrow.transform.localPosition = arrowPos;

            // The checks run from the far end backwards. A finished bar fails the revive; past the
            // window the hero's effect turns off; entering the window turns it on, once only,
            // guarded by isShowEffect.
            if(revive_progress >= 1){
                if(saver != null){
                    saver.SaveOver(false);
                }
                ReviveFailed();
            }else if(revive_progress >= active_range.y){
                if(isShowEffect){
                    isShowEffect = false;
                    if(beSaver != null){
                        beSaver.ShowReviveEffect(false);
                    }
                }
            }else if(!isShowEffect && revive_progress >= active_range.x){
                isShowEffect = true;
                if(beSaver != null){
                    beSaver.ShowReviveEffect(true);
                }
            }

            // The bar sits 2 units above the hero, while the tips panel sits 1.5 units above.
            Vector3 screenPos = beSaver.transform.localPosition;
            screenPos.y += 2f;
            Vector3 pos = Camera.main.WorldToScreenPoint(screenPos);//得到摄像机下的角位置
            Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);//通过ui相机得到这个像素点的世界坐标
            saving_ui.transform.position = worldPos;

            // The kit's extra half step is added after this frame's progress has been computed, so
            // it takes effect from the next frame.
            if(saver != null && saver.isEmergencyMedicalKit){
                revive_timer += Time.deltaTime * 0.5f;
            }
        }

        //新加入死亡玩家，显示拯救提示UI
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public void ShowTips(Hero die_hero)
        {
            Init();
            gameObject.SetActive(true);
            transform.SetSiblingIndex(UIMgr.Instance.reviveUIMgr.GetChildIndex(die_hero));
            HideRevive();
            beSaver = die_hero;
            if(beSaver == null){
                return;
            }
            isShowTips = true;
            Vector3 screenPos = beSaver.transform.localPosition;
            screenPos.y += 1.5f;
            Vector3 pos = Camera.main.WorldToScreenPoint(screenPos);//得到摄像机下的角位置
            Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);//通过ui相机得到这个像素点的世界坐标
            tips_ui.transform.position = worldPos;
        }

        //玩家尝试进行拯救，显示拯救进度条，返回随机数种子
        public int StartRevive(Hero saver)
        {
            // Saves the global Random state and restores it afterwards, so the seeding here leaves
            // other random code untouched.
            Random.State tar_s = Random.state;
            int cur_seed = calcul_seed;
            Random.InitState(calcul_seed);
            calcul_seed = Random.Range(0,int.MaxValue - 1);
            // Returns the seed it used. Because ShowRevive re-seeds from that value, any caller
            // passing the same seed to ShowRevive gets the same active window.
            ShowRevive(saver,cur_seed);
            Random.state = tar_s;
            return cur_seed;
        }

        public void ShowRevive(Hero saver,int seed)
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();

            isShowTips = false;
            isSaving = true;
            isShowEffect = false;
            revive_timer = 0;
            this.saver = saver;
            HideTips();
            stateArrow.transform.localPosition = arrow_startPos;

            Random.InitState(seed);
            float activeArea_x = Random.Range(activeArea_size.x,activeArea_size.y);

            Vector3 pos = arrow_startPos;
            // Example: activeArea_x = 0.7 places the window at x = -95 + 182·0.7 = 32.4, and
            // active_range becomes 0.5 to 0.9.
            pos.x += progress_length * activeArea_x;
            pos.y = -1;

            activeArea.transform.localPosition = pos;

            Vector3 screenPos = beSaver.transform.localPosition;
            screenPos.y += 2f;
            Vector3 tmpPos = Camera.main.WorldToScreenPoint(screenPos);//得到摄像机下的角位置
            Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(tmpPos);//通过ui相机得到这个像素点的世界坐标
            saving_ui.transform.position = worldPos;

            active_range = new Vector2(activeArea_x - activeArea_offset,activeArea_x + activeArea_offset);
        }

        public void HideTips(){
            Debug.Log("HideTips");
            tips_ui.transform.position = farPos;
            isShowTips = false;
        }

        //拯救成功
        public void ReviveSucceed(){
            Init();
            HideTips();
            HideRevive();
            saver = null;
        }

        //拯救失败
        public void ReviveFailed(){
            Init();
            // Goes back to the tips prompt for the same hero; ShowTips also resets the bar state.
            ShowTips(beSaver);
        }

        private void HideRevive(){
            isSaving = false;
            saving_ui.transform.localPosition = farPos;
        }

        public float GetReveiveResult(){
            // Only a stop inside the window scores. Because the window is 0.4 wide, the sine rises
            // from 0 at its start to 1 at its centre. Example: progress 0.7 with a range of 0.5 to
            // 0.9 gives sin(0.5π)·0.5 = 0.5, or 0.6 with the kit, capped at 1.
            float progress = (revive_timer / revive_time);
            if(progress >= active_range.x && progress <= active_range.y)
            {
                float scale = progress - active_range.x;//活动范围的起始点不是0，所以得把起始点归零
                float scoreP = Mathf.Sin((scale / (0.4f)) * Mathf.PI) * revive_max_hp_percent;
                if(saver != null && saver.isEmergencyMedicalKit){
                    scoreP += 0.1f;
                    if(scoreP >= 1){
                        scoreP = 1;
                    }
                }
                return scoreP;
            }
            return 0;
        }
    }
}
