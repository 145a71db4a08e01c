/*
 * Casts a one-shot curse decided by a single seeded roll. On success it walks the current stage's
 * monster and hero layers, turning eligible creatures into frogs along with heroes of other teams.
 * On failure the caster itself becomes a frog, as a Hero or as a TeammateAI. Either way
 * destroy_timer is set right after.
 */
using UnityEngine;
using DrareRix;
using NetworkCommunicate;

namespace Solvenex{
    public class Skill_Curse:ExtraObjInNet{
        public int success_percent;//诅咒 的 成功率 

        protected override void Start(){
            base.Start();
        }

        protected override void InitExtraObj(){
            base.InitExtraObj();
            Random.InitState(m_seed);
            // success_percent 40 succeeds on rolls 0 to 39; 0 or less never succeeds and 100 or
            // more always does.
            if(Random.Range(0,100) < success_percent){
                //变青蛙 怪物
                Transform monsterLayer = ddSystem.stageCtrl.cur_stage.monster_layer;
                // No team check is made in the monster layer, unlike the hero layer.
                for(int i=0;i<monsterLayer.childCount;i++){
                    MonsterAI monster = monsterLayer.GetChild(i).GetComponent<MonsterAI>();
                    // Eligible means active, below y 100, not in its born or unactivated state,
                    // and not an AI_Worm, AI_MoleShark or either spider egg class.
                    if(monster != null && monster.gameObject.activeSelf && monster.transform.position.y < 100){//冥兽界生物暂时不会孵化成青蛙
                        MonsterAnim monAnim = monster.GetComponent<MonsterAnim>();
                        if(monAnim !=null && monAnim.isNotInState("born") && monAnim.isNotInState("unactivated")){
                            if(!(monster is AI_Worm || monster is AI_MoleShark || monster is AI_Spider_Egg || monster is AI_Spider_Egg_InScene)){
                                monster.becomeAnimals(MonsterAI.AnimalType.Frog);
                            }
                        }
                    }
                }
                Transform hero_layer = ddSystem.stageCtrl.cur_stage.hero_layer;
                for (int i = 0; i < hero_layer.childCount; i++)
                {
                    // Each child of hero_layer is checked twice, once as a MonsterAI with the same
                    // filter and once as a Hero.
                    MonsterAI monster = hero_layer.GetChild(i).GetComponent<MonsterAI>();
                    if(monster != null  && monster.gameObject.activeSelf && monster.transform.position.y < 100){
                        MonsterAnim monAnim = monster.GetComponent<MonsterAnim>();
                        Monster m_monster = monster.GetComponent<Monster>();
                        // Creatures of the caster's own team are skipped, and the loop moves on
                        // to the next child of hero_layer.
                        if(m_monster != null && m_monster.MyTeamType == team_type){
                            continue;
                        }
                        if(monAnim !=null && monAnim.isNotInState("born") && monAnim.isNotInState("unactivated")){
                            if(!(monster is AI_Worm || monster is AI_MoleShark || monster is AI_Spider_Egg || monster is AI_Spider_Egg_InScene)){
                                monster.becomeAnimals(MonsterAI.AnimalType.Frog);
                            }
                        }
                    }
                    Hero player = hero_layer.GetChild(i).GetComponent<Hero>();
                    // Any Hero whose team differs from the caster's turns into a frog; heroes get
                    // no state or type filter.
                    if(player != null && player.MyTeamType != this.team_type){
                        player.becomeAnimal(CharaAnimType.CharaFrog);//Hero变青蛙
                    }
                }
            }
            //变青蛙 自己
            else{
                // owner_net must be set on this path; an owner with neither Hero nor TeammateAI is
                // left unchanged.
                if(owner_net.GetComponent<Hero>()!=null){
                    owner_net.GetComponent<Hero>().becomeAnimal(CharaAnimType.CharaFrog);//Hero变青蛙
                }else{
                    TeammateAI teammate = owner_net.GetComponent<TeammateAI>();
                    if(teammate!=null){
                        teammate.becomeAnimals(TeammateAI.AnimalType.Frog);
                    }
                }
            }
            destroy_timer = 1;//销毁掉自己
        }


    }
}
