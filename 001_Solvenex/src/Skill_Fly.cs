/*
 * Gives the owner hero timed flight and shows a wing effect attached to the hero's body.
 * InitExtraObj, when an owner is present, spawns and opens the wings, marks the skill as used,
 * starts flight for fly_time and launches DestoryWings. That coroutine plays the closing animation
 * after fly_time and destroys the wings 0.5 seconds later. Update removes the wings early and
 * stops that coroutine if the hero dies or falls down. fly_time is written to the save state and
 * read back on restore.
 */
using UnityEngine;
using System.Collections;
using DrareRix;

namespace Solvenex
{
    public class Skill_Fly : ExtraObjInNet
    {
        public GameObject wings_obj_preafb;
        public float fly_time;

        private Animator wings_anim;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();


            // 生成技能特效对象
            if ( owner_net != null && OwnerHero != null )
            {
                GameObject wings_obj = GameObject.Instantiate( wings_obj_preafb ) as GameObject;
                wings_obj.transform.parent = OwnerHero.NoumenonTransform;
                // The wings are parented to the hero's body transform, so this local offset keeps
                // them in place as the hero moves.
                wings_obj.transform.localPosition = new Vector3( -0.31f, -0.31f, 0 );
                wings_obj.GetComponent<Entity>().changeDir( 1 );
                wings_anim = wings_obj.GetComponent<Animator>();
                wings_anim.gameObject.SetActive( true );
                wings_anim.Play( "openWing" );

                // 标记下已经释放过技能
                OwnerHero.hadUsedSkill();

                OwnerHero.StartFly( fly_time );

                //启动协程销毁Prefab
                StartCoroutine(DestoryWings());
            }

            // The removal countdown outlasts the wing coroutine: with fly_time 3, the wings close
            // at 3 seconds and are destroyed at 3.5, while this object is removed at 4.
            destroy_timer = fly_time + 1.0f;
        }

        protected override void Update()
        {
            base.Update();
            // 对于技能所有者来说，自然是要实时控制翅膀的
            if ( OwnerHero == null )
                return;

            // Stopping the coroutines first keeps DestoryWings from later cross-fading or
            // destroying wings that are already gone.
            if ( OwnerHero.IsDie || OwnerHero.IsFellDown )
            {
                StopAllCoroutines();
                if ( wings_anim != null )
                    GameObject.Destroy( wings_anim.gameObject );
            }
        }

        /// <summary>
        /// 销毁翅膀
        /// </summary>
        private IEnumerator DestoryWings()
        {
            yield return new WaitForSeconds(fly_time);
            if (wings_anim != null )
                wings_anim.CrossFade("closeWing",0.1f);

            yield return new WaitForSeconds(0.5f);
            if (wings_anim != null)
                GameObject.Destroy(wings_anim.gameObject);
        }

        public override void SetSaveState( TorritroStateObject saveDict )
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute( "fly_time", fly_time );
        }

        public override void RestoreState( TorritroStateObjectRestore saveDict )
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute( "fly_time", out fly_time );
        }
    }
}
