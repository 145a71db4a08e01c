/*
 * Drives a summoned companion that joins the props layer with a summon effect and then follows a
 * hero each frame. Without an owner it searches once a second for the nearest active, living hero
 * within 8 units. With an owner it moves toward that hero, faster when farther away, stops inside
 * dist and turns to match the hero's facing. Disappear replays the effect and removes the object
 * 0.4 seconds later, after which Update stops. Timers, the flag and the target point go into the
 * network save state.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex
{
    public class GodOfWeathCtrl : Entity
    {
        public float speed = 3.0f;
        public float dist = 2.5f;
        float timer;
        Vector3 to_pos = Vector3.zero;
        [System.NonSerialized]
        public Hero owner;
        bool isOver;
        float findOwner_timer;
        protected override void Start()
        {
            base.Start();
            transform.parent = ddSystem.stageCtrl.cur_stage.props_layer;
            var birthEffect = ddSystem.effectsMgr.getEffectByName("summon_effect");
            Vector3 effectPos = transform.position;
            effectPos.y -= 0.1f;
            birthEffect.transform.position = effectPos;
        }
        protected override void Update()
        {
            base.Update();
            if (isOver)
            {
                return;
            }
            if (owner == null)
            {
                findOwner_timer -= UnityEngine.Time.deltaTime;
                // findOwner_timer starts at 0, so the first search happens on the first frame
                // without an owner and then repeats every second.
                if (findOwner_timer < 0)
                {
                    findOwner_timer = 1;
                    FindOwner();
                }
            }
            Move();
        }
        public void Disappear()
        {
            var birthEffect = ddSystem.effectsMgr.getEffectByName("summon_effect");
            Vector3 effectPos = transform.position;
            effectPos.y -= 0.1f;
            birthEffect.transform.position = effectPos;
            StartCoroutine(DeleteDelay());
        }
        System.Collections.IEnumerator DeleteDelay()
        {
            yield return new WaitForSeconds(0.4f);
            DestorySelf();
            isOver = true;
        }
        void FindOwner()
        {
            owner = GetNearestHero(transform.localPosition, 8f);
        }
        Hero GetNearestHero(Vector3 pos, float discover_dis)
        {
            Hero res = null;
            // Starting min_dist at discover_dis means only heroes strictly closer than 8 units
            // qualify. With none in range, null is returned and the search repeats a second later.
            float min_dist = discover_dis;
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                var heroTransform = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                Hero creature = heroTransform.GetComponent<Hero>();
                if (heroTransform.gameObject.activeInHierarchy && null != creature && creature.IsAlive)
                {
                    float cur_dist = MyMath.Distance(heroTransform.position, pos);
                    if (cur_dist < min_dist)
                    {
                        res = creature;
                        min_dist = cur_dist;
                    }
                }
            }
            return res;
        }
        void Move()
        {
            if (owner == null)
            {
                return;
            }
            to_pos = owner.transform.localPosition;
            Vector3 direction_vector = to_pos - transform.localPosition;
            Vector3 tempVec3 = direction_vector;
            // Vertical gaps count 2.5 times, but only in the stop check. A hero 1 unit straight
            // above gives 2.5, which is not below the default dist of 2.5, so the companion still
            // moves.
            tempVec3.y *= 2.5f;
            float dist_between_me_n_target = tempVec3.magnitude;
            if (dist_between_me_n_target < dist)
            {
                return;
            }
            //距离越远速度越快
            float cur_speed = speed * (0.1f + (dist_between_me_n_target - dist) / 1.5f);
            // The step uses the unweighted direction, so the weighting changes only whether and
            // how fast the companion moves, not where it heads.
            direction_vector = direction_vector.normalized * cur_speed * UnityEngine.Time.deltaTime;
            tempVec3 = transform.localPosition;
            tempVec3.x = transform.localPosition.x + direction_vector.x;
            tempVec3.y = transform.localPosition.y + direction_vector.y;
            transform.localPosition = tempVec3;

            // The product is negative only when the companion and the hero face opposite ways.
            if (getDir() * owner.getDir() < 0)
            {
                changeDir(owner.getDir());
            }
        }
        #region 网络存档
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("timer", timer);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("findOwner_timer", findOwner_timer);
            saveDict.SetAttribute("to_pos", to_pos);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("speed", out speed);
            saveDict.TryGetAttribute("timer", out timer);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("findOwner_timer", out findOwner_timer);
            saveDict.TryGetAttribute("to_pos", ref to_pos);
            // After a restore, the owner is always the first entry of ddSystem.heros, whichever
            // hero it followed before.
            owner = ddSystem.heros[0];
        }
        #endregion
    }
}
