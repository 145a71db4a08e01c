/*
 * Watches trigger contacts for a hero that this client owns and that is alive. A dead teammate is
 * recorded as AnotherDyingHero once its current animation is past 80%. The record is cleared when
 * that hero is alive again or when any hero_shadow collider leaves.
 */
using UnityEngine;

namespace Solvenex
{
	public class HeroCheckAnotherHero : MonoBehaviour {

		Hero m_hero;
		void Start()
		{
			// The Hero is found through the rigidbody attached to this object's BoxCollider2D, so
			// that rigidbody's object must carry Hero.
			m_hero = GetComponent<BoxCollider2D>().attachedRigidbody.GetComponent<Hero>();
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if(m_hero==null) return;
			if(m_hero.IsOwner==false) return;
			if(m_hero.IsAlive==false) return;


			if( other.gameObject.CompareTag( "hero_shadow" ) )
			{
				if(other.attachedRigidbody!=null)
				{
					Hero another_hero = other.attachedRigidbody.GetComponent<Hero>();
					if(another_hero!=null){
						
						if(another_hero.IsAlive==false && m_hero.IsAlive)
						{
							// The check needs more than 0.8 of the dead hero's current layer-0
							// animation to have played. The dead hero must also be on the same
							// team.
							if(another_hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > 0.8f &&
							   m_hero.MyTeamType==another_hero.MyTeamType)
							{
								m_hero.AnotherDyingHero = another_hero;
							}
						}
					}
				}
			}		
		}

		void OnTriggerStay2D(Collider2D other)
		{
			if(m_hero.IsOwner==false) return;
			if(m_hero.IsAlive==false) return;
			// Once a recorded hero is dead, scanning stops until it revives. A second dead
			// teammate in range therefore does not replace it.
			if(m_hero.AnotherDyingHero!=null && m_hero.AnotherDyingHero.IsAlive==false) return;
			
			if( other.gameObject.CompareTag( "hero_shadow" ) )
			{
				if(other.attachedRigidbody!=null)
				{
					Hero another_hero = other.attachedRigidbody.GetComponent<Hero>();
					if(another_hero!=null){
						
						if(another_hero.IsAlive==false)
						{
							if(another_hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > 0.8f &&
							   m_hero.MyTeamType==another_hero.MyTeamType)
							{
								m_hero.AnotherDyingHero = another_hero;
							}
						}
					}

					if(another_hero!=null){
						// A recorded hero that is alive again is dropped while it is still in
						// contact.
						if(another_hero.IsAlive && m_hero.AnotherDyingHero==another_hero)
						{
							m_hero.AnotherDyingHero = null;
						}
					}

				}
			}
		}

		void OnTriggerExit2D(Collider2D other)
		{
			if(m_hero.IsAlive==false) return;

			if( other.gameObject.CompareTag( "hero_shadow" ) )
			{
				// Any hero_shadow leaving clears the record, even if it is not the recorded hero.
				m_hero.AnotherDyingHero = null;
			}
		}
	}
}
