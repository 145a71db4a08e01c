/*
 * Base for skull monsters with an optional dormant start. With isSkullNeedBorn set, Start shows
 * the unactivated pose and disables wandering without a target. The first discoverTarget plays the
 * born animation and clears the flag. While "born" plays, Update keeps asking the move handler to
 * reset direction. The flag is saved and restored, so a restored skull does not wake a second
 * time.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Skull_Basic : MonsterAI
    {
        public bool isSkullNeedBorn;
        protected override void Start()
        {
            base.Start();
            if (isSkullNeedBorn)
            {
                needNotFoundTargetMove = false;
                monsterAnim.unactivated();
            }
        }
        protected override void discoverTarget()
        {
            base.discoverTarget();
            if (isSkullNeedBorn)
            {
                isSkullNeedBorn = false;
                monsterAnim.born();
            }
        }
        protected override void Update()
        {
            base.Update();
            if (monster != null && monsterAnim != null && !monsterAnim.isNotInState("born"))
            {
                // Set on every frame of "born" rather than once, so direction stays reset for the
                // whole animation.
                monster.moveHandler.needResetDir = true;
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isSkullNeedBorn", isSkullNeedBorn);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isSkullNeedBorn", out isSkullNeedBorn);
        }
    }
}
