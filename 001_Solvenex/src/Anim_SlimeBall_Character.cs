/*
 * Lobs a slime ball: the noumenon child starts at startHeight and follows gravity while the root
 * moves horizontally in the facing direction. It switches to the hit animation once it is
 * descending at or below 0.3, or at once on wall contact, with the height pinned at 0.3.
 * EvtBornSlime, kept under its name by DoNotRename, spawns a networked slime through Photon on the
 * isServerObj instance and, when isCastSmallBullet is set, scatters four local
 * Anim_Throwing_Bullet shards.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;
using Photon.Pun;

namespace Solvenex
{
    public class Anim_SlimeBall_Character : FlyingObj
    {
        public float startHeight;
        /// <summary>
        /// Initial upward speed; gravity of 20 units/s² cancels it in about 0.5 s, so the ball
        /// peaks roughly 2.5 units above startHeight.
        /// </summary>
        private float y_speed = 10;
        public GameObject slime_prefab;
        private bool isExplode = false;

        public bool isCastSmallBullet;//是不是射击四个弹弓
        public GameObject smallBullet_prefab;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();

            Vector3 tmp_pos = this.noumenon.localPosition;
            tmp_pos.y = this.startHeight;
            this.noumenon.localPosition = tmp_pos;
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            if (!isExplode)
            {
                //上升下降
                this.y_speed += -20f * Time.deltaTime;
                Vector3 tmp_pos = this.noumenon.localPosition;
                tmp_pos.y += this.y_speed * Time.deltaTime;
                this.noumenon.localPosition = tmp_pos;
                //前进
                Vector3 tmp_pos2 = transform.position;
                tmp_pos2.x += this.speed * Time.deltaTime * this.m_ent.getDir();
                transform.position = tmp_pos2;

                // Requiring downward speed keeps a ball that starts below 0.3 from exploding on
                // its way up.
                if (tmp_pos.y <= 0.3f && this.y_speed < 0)
                {
                    this.isExplode = true;
                    animator.CrossFade("hit", 0.1f);
                }
            }
        }


        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            Vector3 tmp_pos = this.noumenon.localPosition;
            // Snaps the height to the explosion level before switching to hit, for any wall
            // direction.
            tmp_pos.y = 0.3f;
            this.noumenon.localPosition = tmp_pos;

            isExplode = true;
            animator.CrossFade("hit", 0.1f);
        }

        /// <summary>
        /// Same ending as collideWall, but ignored once the ball has already exploded.
        /// </summary>
        protected void unableMoveDir(DIR dir)
        {
            if (this.isExplode)
                return;
            Vector3 tmp_pos = this.noumenon.localPosition;
            tmp_pos.y = 0.3f;
            this.noumenon.localPosition = tmp_pos;

            isExplode = true;
            animator.CrossFade("hit", 0.1f);
        }

        [DoNotRename]
        void EvtBornSlime()
        {
            // Only the isServerObj instance creates the slime, as a master-client object whose
            // token data carries the owner's PhotonView ID.
            if (isServerObj)
            {
                EntityToken slimeToken = new EntityToken();
                slimeToken.sync_view_id = this.owner.GetComponent<PhotonView>().ViewID;

                Vector3 tmp_pos = transform.position;
                // Spawned 0.02 above the ball, and the position is assigned again after
                // instantiation.
                tmp_pos.y += 0.02f;
                GameObject tmpobj = PunGameLobbyCtrl.InstantiateMasterObject(this.slime_prefab.name, tmp_pos, Quaternion.identity, 0, slimeToken.data);
                tmpobj.transform.position = tmp_pos;
                tmpobj.GetComponent<Entity>().changeDir(m_ent.getDir());
            }

            // Shards are created on every instance, not only the server one, with isServerObj
            // copied onto each.
            if (isCastSmallBullet)
            {
                castSmallBullet();
            }
        }

        void castSmallBullet()
        {
            // Indices 0 and 1 face right and 2 and 3 face left; each pair aims 0.4 up and 0.4
            // down, about 22 degrees off horizontal.
            for (int i = 0; i < 4; i++)
            {
                GameObject smallBullet = GameObject.Instantiate(this.smallBullet_prefab);
                smallBullet.transform.position = this.transform.position;
                smallBullet.transform.parent = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                if (i < 2)
                {
                    smallBullet.GetComponent<Entity>().changeDir(1);
                }
                else
                {
                    smallBullet.GetComponent<Entity>().changeDir(-1);
                }
                DamageInfo smallDmg = smallBullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                smallDmg.tag = "mDamage_collider";
                // Each shard gets the tag mDamage_collider and 70% of its prefab damage, e.g. 10
                // becomes 7.
                smallDmg.damage = (int)(smallDmg.damage * 0.7f);
                Anim_Throwing_Bullet small_Throwing_bullet = smallBullet.GetComponent<Anim_Throwing_Bullet>();
                if (i == 0)
                {
                    small_Throwing_bullet.move_dir = (new Vector2(1, 0.4f)).normalized;
                }
                else if (i == 1)
                {
                    small_Throwing_bullet.move_dir = (new Vector2(1, -0.4f)).normalized;
                }
                else if (i == 2)
                {
                    small_Throwing_bullet.move_dir = (new Vector2(-1, 0.4f)).normalized;
                }
                else if (i == 3)
                {
                    small_Throwing_bullet.move_dir = (new Vector2(-1, -0.4f)).normalized;
                }
                small_Throwing_bullet.speed = 2;
                small_Throwing_bullet.isServerObj = this.isServerObj;
                // Fades each shard in over 0.3 s.
                smallBullet.AddComponent<FadeInObj>();
                smallBullet.GetComponent<FadeInObj>().fade_time = 0.3f;
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("y_speed", y_speed);
            saveDict.SetAttribute("isExplode", isExplode);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("isExplode", out isExplode);
        }
    }
}
