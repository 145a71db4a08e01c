/*
 * A pet-egg treasure. Until it is picked up, Update keeps the egg's position as the spawn point.
 * PickUp resets the level to 1 and scatters ten local egg fragments. On the master client it also
 * spawns a small dinosaur over the network, tagged with the owner's and the prop's network IDs,
 * and subscribes to stage changes. After each stage change the master client checks whether the
 * owner still has a dinosaur in the hero layer. If not, it spawns one near the stage entry, with a
 * prefab and eaten-meat count chosen by props.level.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class BigEggProps : PropTreasure, Observer
    {
        public GameObject dinosaur_small_prefab;
        public GameObject dinosaur_normal_prefab;
        public GameObject dinosaur_biggest_prefab;
        public GameObject egg_fragment_prefab;

        /// <summary>
        /// Spawn point for the dinosaur: the egg's last position before pickup, or a point near the
        /// stage entry after a stage change.
        /// </summary>
        private Vector3 born_pet_pos;


        // Start is called before the first frame update
        protected override  void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        void Update()
        {
            // While the egg lies on the ground, its spawn point follows its position each frame.
            if(!props.isPickup){
                born_pet_pos = this.transform.position;
            }
        }

        protected override  void PickUp()
        {
            base.PickUp();
            props.level = 1;   //重置生命值
            // If the owner is more than 3 units from the egg, the pet spawns at the owner instead;
            // Vector2.Distance ignores z.
            if (Vector2.Distance(born_pet_pos, props.Owner.transform.position) > 3)
                born_pet_pos = props.Owner.transform.position;
            // These fragments use the unseeded global Random and are spawned on every client that
            // runs PickUp, so their scatter can differ between clients.
            for (int i = 0; i < 10; i++)
            {
                float x_add = Random.Range(-0.1f, 0.1f);
                float upForce = Random.Range(0.2f, 0.5f);
                float y_add = Random.Range(-0.05f, 0.05f);

                Vector3 egg_fragment_pos = born_pet_pos + new Vector3(x_add, y_add, 0);
                Vector3 egg_fragment_up_force = new Vector3(0, upForce, 0);
                Vector3 egg_fragment_horizon_force = new Vector3(Random.Range(-1.0f, 1.0f), upForce, Random.Range(-0.2f, 0.2f));
                GameObject egg_fragment = Instantiate(egg_fragment_prefab);
                egg_fragment.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                egg_fragment.transform.position = egg_fragment_pos;
                egg_fragment.GetComponent<PhysicalSimulate>().Init(egg_fragment_up_force, egg_fragment_horizon_force, upForce < 0);
            }
            // Only the master client creates the dinosaur and subscribes to stage changes, so
            // respawns on later stages are also driven from that client.
            if (PhotonNetwork.IsMasterClient)
            {
                PropsToken propsToken = new PropsToken();
                // The token carries the owner's and this prop's network IDs as instantiation data
                // for the spawned dinosaur.
                propsToken.sync_view_id = props.Owner.NetId;
                propsToken.PropsId = props.NetId;

                GameObject dino = PunGameLobbyCtrl.InstantiateMasterObject(dinosaur_small_prefab.name, born_pet_pos, Quaternion.identity, 0, propsToken.data);
                dino.transform.position = born_pet_pos;
                dino.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                dino.GetComponent<Entity>().changeDir(props.Owner.getDir());
                dino.GetComponent<Animator>().Play("born");

                // Non-master clients never subscribe, so onNotify only runs on the master client.
                StageChangedSub.getSingleton().addObserver(this);
            }
            if (props.Owner.IsOwner)
                ddSystem.achievementMgr.GainAchievement(AchievementType.Do_you_see_my_little_dino);
        }


        #region 观察者接口
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.StageChanged)
            {
                if (props.isPickup)
                {
                    int heroLen = ddSystem.stageCtrl.cur_stage.hero_layer.childCount;

                    // Stays true unless some child of the hero layer is a DinosaurA whose master
                    // is this owner.
                    bool newborn = true;
                    for (int i = 0; i < heroLen; i++)
                    {
                        AI_CharacterSummon_DinosaurA item = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<AI_CharacterSummon_DinosaurA>();
                        if (item != null && item.master == props.Owner)
                        {
                            newborn = false;
                            break;
                        }
                    }

                    if (newborn && PhotonNetwork.IsMasterClient)
                    {
                        // With no activated stage way, the pet spawns inward from the entry way,
                        // opposite its inputToMove: a LEFT entry puts it 2 units to the right, and
                        // a DOWN entry puts it 1.3 units up.
                        if (ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay == null)
                        {

                            StageWay inway = ddSystem.stageCtrl.cur_stage.entry_way;
                            Vector3 dir = Vector3.zero;
                            switch (inway.inputToMove)
                            {
                                case DIR.LEFT:
                                    dir.x += 2.0F;
                                    break;
                                case DIR.RIGHT:
                                    dir.x -= 2.0F;
                                    break;
                                case DIR.DOWN:
                                    dir.y += 1.3F;
                                    break;
                                case DIR.UP:
                                    dir.y -= 1.3f;
                                    break;
                            }
                            Vector3 pos = inway.transform.position + dir;
                            born_pet_pos = pos;
                        }
                        else
                        {
                            born_pet_pos = ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;
                        }

                        PropsToken propsToken = new PropsToken();
                        propsToken.sync_view_id = props.Owner.NetId;
                        propsToken.PropsId = props.NetId;

                        GameObject res = dinosaur_small_prefab;
                        // The eaten-meat count passed to the dinosaur is curValue minus 3 at level
                        // 2 and minus 8 at level 3; e.g. a curValue of 10 at level 3 gives 2. Any
                        // other level keeps the small prefab and the full curValue.
                        int eater = props.curValue;
                        if (props.level == 2)
                        {
                            res = dinosaur_normal_prefab;
                            eater -= 3;
                        }
                        else if (props.level == 3)
                        {
                            eater -= 8;
                            res = dinosaur_biggest_prefab;
                        }

                        GameObject dino = PunGameLobbyCtrl.InstantiateMasterObject(res.name, born_pet_pos, Quaternion.identity, 0, propsToken.data);
                        dino.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                        dino.transform.position = born_pet_pos;
                        dino.GetComponent<AI_CharacterSummon_DinosaurA>().SetEatedMeatNum(eater);
                        dino.GetComponent<Entity>().changeDir(props.Owner.getDir());
                        dino.GetComponent<Animator>().Play("born");
                    }


                }
            }


        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this);
        }
        #endregion

        /// <summary>
        /// Only acts in PVP mode with a biggest prefab assigned; it then spawns the biggest
        /// dinosaur wherever the small one would be used.
        /// </summary>
        public void MaxLevelPVP()
        {
            if (!ddSystem.pvpMgr.getIsPVPMode)
            {
                return;
            }

            if (null == dinosaur_biggest_prefab)
            {
                return;
            }

            // Overwriting the small prefab changes both the PickUp spawn and the level-1 respawn
            // after stage changes.
            dinosaur_small_prefab = dinosaur_biggest_prefab;
        }
    }
}
