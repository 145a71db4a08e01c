/*
 * Opens a gift when the extra object initialises. One roll from InitState(m_seed) chooses between
 * a bomb, spawned on every client, and an item drop, chosen by a second roll and spawned only on
 * the master client. It then sets its own damage from the owner's attack and a 10 s destroy_timer.
 * Only bomb_possibility and damageFactor are saved and restored.
 */
using UnityEngine;
using Photon.Pun;
using DrareRix;
using NetworkCommunicate;

namespace Solvenex{
    public class Skill_ChristmasPresent:ExtraObjInNet{
        [SerializeField]
        float damageFactor = 1.3f;
        public int bomb_possibility;
        public GameObject bomb_prefab;
        protected override void InitExtraObj(){
            base.InitExtraObj();
            destroy_timer = 10;
            // Seeding before the first roll makes both the bomb-or-drop choice and the drop type
            // follow from m_seed alone.
            Random.InitState(m_seed);

            // Random.Range(0,100) gives 0 to 99, so bomb_possibility 30 makes a bomb on rolls 0 to
            // 29, which is 30 percent; 100 or more always makes a bomb.
            if(Random.Range(0,100) < bomb_possibility){
                BornBombing(transform.position);
            }
            else{
                if(PhotonNetwork.IsMasterClient){
                    BornSomethingOnMaster(transform.position);
                }
            }
            // owner_net must be set here; an owner without a Creature component keeps the flat
            // damage of 5.
            Creature onwer_creat = owner_net.GetComponent<Creature>();
            int damage = 5;
            if(onwer_creat != null){
                // damageFactor 1.3 with attack 40 gives 52 after truncation.
                damage = (int)(damageFactor * onwer_creat.propertiesInspector.attack);
            }
            damageInfo.damage = damage;
        }

        void BornSomethingOnMaster(Vector3 pos){
            // Continues the sequence seeded in InitExtraObj. Buckets of the 0 to 99 roll: 25
            // percent each for boomerang, dagger and two apples, 3 percent each for MagicOrb
            // through SpellBook, 4 percent for SummonSkull and the last 3 percent for WeirdBlood.
            int t_type = Random.Range(0,100);
            if(t_type<25){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(
                    pos,Props.ActiveCategory.Boomerang
                );
                return;
            }
            if(t_type<50){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(
                    pos,Props.ActiveCategory.Dagger
                );
                return;
            }
            if(t_type<75){
                // This bucket drops two apples at the same spot.
                DDSystem.Instance.itemDropSys.supply_dropSys.GetSupplyApple(pos);
                DDSystem.Instance.itemDropSys.supply_dropSys.GetSupplyApple(pos);
                return;
            }
            if(t_type<78){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.MagicOrb);
                return;
            }
            if(t_type<81){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.MagicPendantTypeA);
                return;
            }
            if(t_type<84){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.MagicPendantTypeB);
                return;
            }
            if(t_type<87){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.ScareCrowDoll);
                return;
            }
            if(t_type<90){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.SlimeBomb);
                return;
            }
            if(t_type<93){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.SpellBook);
                return;
            }
            if(t_type<97){
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.SummonSkull);
                return;
            }
            DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos,Props.ActiveCategory.WeirdBlood);
            return;
        }



        void BornBombing(Vector3 pos){
            GameObject bomb_obj = GameObject.Instantiate(bomb_prefab);
            bomb_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bomb_obj.transform.localPosition = pos;
            if(OwnerHero != null)
                bomb_obj.GetComponent<Entity>().changeDir(OwnerHero.getDir());
            DamageInfo damageInfo = bomb_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Bomb damage is fixed at 35, independent of damageFactor and the owner's attack.
            damageInfo.damage = 35;
            // A hero owner gives its team; any other owner falls back to this gift's own team.
            damageInfo.attacker_team_type = OwnerHero != null ? OwnerHero.MyTeamType : team_type;
        }

        /// <summary>
        /// 当前场景存档点
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.SetValue</param>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("bomb_possibility",bomb_possibility);
            saveDict.SetAttribute("damageFactor",damageFactor);
        }
        
        /// <summary>
        /// 回溯
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.value</param>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("bomb_possibility",out bomb_possibility);
            saveDict.TryGetAttribute("damageFactor",out damageFactor);
        }
    }
}
