using UnityEngine;
using static Solvenex.Debuff;

namespace Solvenex
{
    public class Anim_SpiderPoisonBullet : Anim_FireBullet
    {
        /// <summary>
        /// Forces the born state from frame 0 before the first Update.
        /// </summary>
        private void Awake()
        {
            this.GetComponent<Animator>().Play("born", 0, 0);
        }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
        }
    }
}
