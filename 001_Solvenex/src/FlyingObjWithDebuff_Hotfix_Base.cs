using UnityEngine;
using ND;
using DrareRix;

namespace Solvenex {
    /// <summary>
    /// Overrides only call the base, so per-prefab subclasses can replace behaviour while keeping
    /// the base snapshot logic.
    /// </summary>
    public class FlyingObjWithDebuff_Hotfix_Base : FlyingObjWithDebuff {
        protected override void Start() {
            base.Start();
        }

        public override void SetSaveState(LudeoStateObject saveDict) {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(LudeoStateObjectRestore saveDict) {
            base.RestoreState(saveDict);
        }
    }
}
