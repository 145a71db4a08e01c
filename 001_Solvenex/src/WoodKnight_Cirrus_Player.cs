/*
 * A vine placed under a monster. Start snaps it to (0, -0.1) in the parent's space and reads
 * m_isBoss from the parent Monster. For an ordinary monster it plays born, idle and die over about
 * 2.5 seconds while holding the monster still for 3 seconds. For a boss it only plays born and
 * then crossfades to skill after 0.1 seconds.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class WoodKnight_Cirrus_Player : Entity
    {
        Animator _cirrusAnim;
        public bool _isBoss = false;
        Monster _monster;

        protected override void Start()
        {
            base.Start();
            Vector3 pos = transform.localPosition;
            pos.x = 0;
            pos.y = -0.1f;
            transform.localPosition = pos;
            // The parent must carry a Monster component, because m_isBoss is read from it straight
            // away.
            _monster = transform.parent.GetComponent<Monster>(); 
            _isBoss = _monster.m_isBoss;
            _cirrusAnim = GetComponent<Animator>();
            if (!_isBoss)
            {
                StartCoroutine(PlayCirrusAnim_Process());
                StartCoroutine(Cirrus_Process());
            }
            else
            {
                StartCoroutine(PlayCirrusAnimBoss_Process());
            }
        }

        IEnumerator PlayCirrusAnim_Process()
        {
           
            _cirrusAnim.Play("Base Layer.born");
            yield return new WaitForSeconds(1);
            _cirrusAnim.Play("Base Layer.idle");
            yield return new WaitForSeconds(1.5f);
            // The die crossfade takes 0.5 seconds, starting 2.5 seconds after born.
            _cirrusAnim.CrossFade("Base Layer.die", 0.5f);
            yield return new WaitForEndOfFrame();
        }

        IEnumerator Cirrus_Process()
        {
            // The monster is held for 3 seconds, half a second past the start of the die
            // crossfade.
            _monster.CanNotMove();
            yield return new WaitForSeconds(3);
            _monster.CanMove();
        }

        IEnumerator PlayCirrusAnimBoss_Process()
        {

            _cirrusAnim.Play("Base Layer.born");
            // A boss vine stays in born only 0.1 seconds before blending into skill over 0.1
            // seconds.
            yield return new WaitForSeconds(0.1f);
            _cirrusAnim.CrossFade("Base Layer.skill", 0.1f);
            yield return new WaitForEndOfFrame();
        }


    }
}
