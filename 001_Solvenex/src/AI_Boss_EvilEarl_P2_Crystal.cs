/*
 * Drives one crystal orb of the second-phase boss. Each frame it snaps to its ball transform,
 * copies the boss's scale and rotation, runs an alpha fade, and keeps its sprites one sorting step
 * behind or in front of the boss. Whatever spawns it must assign m_boss, ball_t, is_L_Ball and
 * bullet_damage, because Update does nothing until m_boss and ball_t are set. On the master client
 * a randomized timer chooses when to fire, and the shot is broadcast by RPC so that every client
 * spawns its own bullet toward the same target position. Save and restore keep the references as
 * scene paths and the timers and fade flags as plain values.
 */
using UnityEngine;
using Photon.Pun;
using Newtonsoft.Json;
using ND;

namespace Solvenex
{
    public class AI_Boss_EvilEarl_P2_Crystal : Photon.Pun.MonoBehaviourPun, ND.IStateSaveable
    {
        //用来写-水晶子弹-
        public GameObject bullet_prefab;
        [System.NonSerialized]
        public int bullet_damage;
        [System.NonSerialized]
        public AI_Boss_EvilEarl_P2 m_boss;
        [System.NonSerialized]
        public Transform ball_t;
        [System.NonSerialized]
        public bool is_L_Ball;
        private DDSystem ddSystem;

        //shader动画
        private SpriteRenderer[] m_sr_list;
        private Transform crystal_t;
        /// <summary>
        /// Fetched lazily in Update from m_boss instead of in Start, so it gets filled once the
        /// boss is assigned and again after a restore, which does not save it.
        /// </summary>
        private MonsterAnim m_bossAnim;
        /// <summary>
        /// FadeIn and FadeOut each clear the other flag, and if both are set, as can happen after a
        /// restore, Update runs only the fade-in.
        /// </summary>
        private bool isFadeIn;
        private bool isFadeOut;
        //射子弹计时
        private float cast_bullet_timer;
        /// <summary>
        /// Base seconds between shots; each reset scales it by 0.8 to 1.2, so with 8 the next shot
        /// comes 6.4 to 9.6 seconds later.
        /// </summary>
        private float cast_bullet_interval;

        /// <summary>
        /// Registers with LudeoManager.Instance while enabled so SetSaveState gets captured, and
        /// deregisters in OnDisable; the null-conditional call skips both when no instance exists.
        /// </summary>
        private void OnEnable() {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable() {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        // Use this for initialization
        void Start()
        {
            ddSystem=GameObject.Find("system").GetComponent<DDSystem>();
            m_sr_list=GetComponentsInChildren<SpriteRenderer>();
            crystal_t=transform.Find("noumenon/effect/crystal");
            //射击时间
            cast_bullet_interval=8f;
            // A random first delay between 0 and 8 seconds keeps crystals created on the same
            // frame from firing together.
            cast_bullet_timer=Random.Range(0f,cast_bullet_interval);
        }

        // Update is called once per frame
        void Update()
        {
            // Skips everything, including following the ball, while the photon view reports it is
            // not active; a missing photonView does not block the update.
            if(photonView!=null && !photonView.isActived){
                return;
            }

            if(ball_t==null){
                return;
            }
            if(m_boss==null){
                return;
            }
            if(m_bossAnim==null){
                m_bossAnim=m_boss.GetComponent<MonsterAnim>();
            }

            // Position comes from ball_t, while scale and rotation come from the boss, so the
            // crystal flips along with the boss.
            transform.position=ball_t.position;
            transform.localScale=m_boss.transform.localScale;
            transform.localRotation=m_boss.transform.localRotation;

            //透明动画
            if(isFadeIn){
                bool _if_finish=false;
                for (int i = 0; i < m_sr_list.Length; i++)
                {
                    var _sr=m_sr_list[i];
                    if(_sr!=null){
                        var _color=_sr.color;
                        // Alpha changes by frame time, so a full fade from 0 to 1 takes about one
                        // second, for example 60 frames at 1/60 s each.
                        _color.a+=Time.deltaTime;
                        if(_color.a>1f){
                            _color.a=1f;
                            // The fade ends on the frame when any one renderer reaches the limit.
                            _if_finish=true;
                        }
                        _sr.color=_color;
                    }
                }
                if(_if_finish){
                    isFadeIn=false;
                }
            }else if(isFadeOut){
                bool _if_finish=false;
                for (int i = 0; i < m_sr_list.Length; i++)
                {
                    var _sr=m_sr_list[i];
                    if(_sr!=null){
                        var _color=_sr.color;
                        _color.a-=Time.deltaTime;
                        if(_color.a<0f){
                            _color.a=0f;
                            _if_finish=true;
                        }
                        _sr.color=_color;
                    }
                }
                if(_if_finish){
                    isFadeOut=false;
                }
            }

            // The left ball draws one order below the boss and the right ball one above, which
            // places them behind and in front of it.
            for (int i = 0; i < m_sr_list.Length; i++)
            {
                var _sr=m_sr_list[i];
                if(_sr!=null){
                    if(is_L_Ball){
                        _sr.sortingOrder=m_boss.sort_order-1;
                    }else{
                        _sr.sortingOrder=m_boss.sort_order+1;
                    }
                }
            }

            //服务器端更新射子弹
            if(PhotonNetwork.IsMasterClient){
                UpdateCastBullet();
            }
        }

        //统一归正
        void LateUpdate(){
            // Repeats the sorting pass after every Update has run, so a sort_order that the boss
            // changes later in the same frame is still followed.
            if(m_boss!=null){
                for (int i = 0; i < m_sr_list.Length; i++)
                {
                    var _sr=m_sr_list[i];
                    if(_sr!=null){
                        if(is_L_Ball){
                            _sr.sortingOrder=m_boss.sort_order-1;
                        }else{
                            _sr.sortingOrder=m_boss.sort_order+1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces every sprite fully transparent first, so the fade always starts from 0 whatever
        /// the current alpha is.
        /// </summary>
        public void FadeIn(){
            for (int i = 0; i < m_sr_list.Length; i++)
            {
                var _sr=m_sr_list[i];
                if(_sr!=null){
                    var _color=_sr.color;
                    _color.a=0f;
                    _sr.color=_color;
                }
            }
            isFadeIn=true;
            isFadeOut=false;
        }

        /// <summary>
        /// Mirror of FadeIn: sets alpha to 1 and lets Update lower it to 0 over about a second.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public void FadeOut(){
            for (int i = 0; i < m_sr_list.Length; i++)
            {
                var _sr=m_sr_list[i];
                if(_sr!=null){
                    var _color=_sr.color;
                    _color.a=1f;
                    _sr.color=_color;
                }
            }
            
            isFadeOut=true;
            isFadeIn=false;
        }

        //射击
        private void UpdateCastBullet(){
            // Once the timer reaches 0 or below it stays there, and the target check repeats every
            // frame until a shot is allowed.
            if(cast_bullet_timer>0f){
                cast_bullet_timer-=Time.deltaTime;
                return;
            }

            Transform _target_t=MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer,m_boss.transform);
            if(_target_t!=null){
                float dx= Mathf.Abs(_target_t.position.x-m_boss.transform.position.x);
                float dy= Mathf.Abs(_target_t.position.y-m_boss.transform.position.y);

                // A shot needs the nearest hero nearly level with the boss (under 1 unit
                // vertically) but more than 4 units away horizontally, with the boss animator in
                // idle or move; dx 5 and dy 0.5 fires, dx 3 does not.
                if(dy<1f
                &&  dx>4f
                &&  (m_bossAnim.cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.idle")
                ||  m_bossAnim.cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.move"))
                ){
                    cast_bullet_timer=cast_bullet_interval*Random.Range(0.8f,1.2f);
                    // RpcTarget.All runs the spawn on every client, the master included, and only
                    // the target position is sent.
                    photonView.RPC("OnEventBornFlyBullet", RpcTarget.All, _target_t.position);
                }
            }
        }

        [Photon.Pun.PunRPC]
        protected void OnEventBornFlyBullet(Vector3 t_pos){
            //生成飞行物 magic_crystal_bullet
            GameObject _fly_bullet=Instantiate(bullet_prefab);
            _fly_bullet.transform.parent=ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // The bullet starts at the boss's height but at the crystal's x; the crystal's height
            // above the boss goes into born_height instead.
            Vector3 _born_pos=m_boss.transform.position;
            _born_pos.x=crystal_t.position.x;
            _fly_bullet.transform.position=_born_pos;
            // Facing is chosen from the target's x relative to the spawn point: a target to the
            // right gives 1, anything else, including equal x, gives -1.
            Entity _entity=_fly_bullet.GetComponent<Entity>();
            //设置方向
            if(t_pos.x > _fly_bullet.transform.position.x)
            {
                _entity.changeDir(1);
            }else{
                _entity.changeDir(-1);
            }
            float _born_height=crystal_t.position.y - m_boss.transform.position.y;
            Anim_MagicCrystal_Bullet _fly_bullet_anim=_fly_bullet.GetComponent<Anim_MagicCrystal_Bullet>();
            // SendMessage delivers MsgSetupAttackPos to any component on the bullet that has a
            // method with that name.
            _fly_bullet_anim.SendMessage("MsgSetupAttackPos",t_pos);
            _fly_bullet_anim.speed=7.5f;
            _fly_bullet_anim.born_height=_born_height;

            //设置伤害
            DamageInfo _dInfo=_fly_bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _dInfo.tag="eDamage_collider";
            _dInfo.damage=bullet_damage;
        }

        /// <summary>
        /// References are stored as scene paths wrapped by Utility.ParseToLudeoNull; m_bossAnim and
        /// the sprite list are not stored and get rebuilt at runtime.
        /// </summary>
        public void SetSaveState(DrareRix.TorritroStateObject saveDict) {
            saveDict.SetAttribute("bullet_damage", bullet_damage);
            saveDict.SetAttribute("m_boss", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(m_boss.gameObject)));
            saveDict.SetAttribute("ball_t", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(ball_t.gameObject)));
            saveDict.SetAttribute("is_L_Ball", is_L_Ball);
            saveDict.SetAttribute("isFadeIn", isFadeIn);
            saveDict.SetAttribute("isFadeOut", isFadeOut);
            saveDict.SetAttribute("cast_bullet_timer", cast_bullet_timer);
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject())));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
		}

        public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict) {
		}

        public void RestoreState(DrareRix.TorritroStateObjectRestore saveDict) {
            saveDict.TryGetAttribute("bullet_damage", out bullet_damage);
            saveDict.TryGetAttribute("m_boss", out string d_m_boss);
            // The boss and the ball are found again with GameObject.Find by the saved path, so
            // those objects must exist under the same names when this runs.
            m_boss = GameObject.Find(Utility.ParseFromLudeoNull(d_m_boss)).GetComponent<AI_Boss_EvilEarl_P2>();
            saveDict.TryGetAttribute("ball_t", out string d_ball_t);
            ball_t = GameObject.Find(Utility.ParseFromLudeoNull(d_ball_t)).transform;
            saveDict.TryGetAttribute("is_L_Ball", out is_L_Ball);
            saveDict.TryGetAttribute("isFadeIn", out isFadeIn);
            saveDict.TryGetAttribute("isFadeOut", out isFadeOut);
            saveDict.TryGetAttribute("cast_bullet_timer", out cast_bullet_timer);
        }

        public GameObject GetRootObject() {
            return gameObject;
        }

        public string GetKey() {
            return Utility.GetGameObjectPath(gameObject, true, true);
        }
    }

}
