/*
 * Barrel that lights once any hero in ddSystem.heros comes within dist_to_hero_light, crossfading
 * to "light". lightToBomb breaks it through its BreakableEntity, and Bomb plays the explosion
 * state. Start pushes bombDamge into the child DamageInfo.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class BombBarrelLight : MonoBehaviour
    {
        public float dist_to_hero_light;
        public int bombDamge = 30;

        private DDSystem ddSystem;
        private Animator animator;

        private bool isLight = false;
        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            animator = GetComponent<Animator>();

            DamageInfo damage = GetComponentInChildren<DamageInfo>();
            damage.damage = bombDamge;
            damage.hard_value = 50;
        }

        // Update is called once per frame
        void Update()
        {
            // isLight is never reset in this class, so the hero scan and the light crossfade
            // happen at most once per instance.
            if (!isLight)
            {
                foreach (Hero player in ddSystem.heros)
                {
                    if (MyMath.Distance(player.transform.position, transform.position) < dist_to_hero_light)
                    {
                        isLight = true;
                        animator.CrossFade("light", 0.1f);
                        break;
                    }
                }
            }
        }

        [DoNotRename]
        private void lightToBomb()
        {
            // Integer Random.Range excludes its maximum, so this yields -1 or 0; 0 is turned into
            // 1, giving a direction of -1 or 1 with equal chance.
            int dir = UnityEngine.Random.Range(-1, 1);
            if (dir == 0)
                dir = 1;
            GetComponent<BreakableEntity>().Break(dir,1);
        }

        public void Bomb()
        {
            animator.CrossFade("bomb", 0.03f);
        }
    }
}
