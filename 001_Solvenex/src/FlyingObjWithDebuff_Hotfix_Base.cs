/*
 * Start, SetSaveState and RestoreState only call the base versions, so behavior and save keys
 * match FlyingObjWithDebuff for each numbered subclass.
 */
using UnityEngine;
using ND;
using DrareRix;

namespace Solvenex {
    public partial class FlyingObjWithDebuff_Hotfix_Base : FlyingObjWithDebuff {
        protected override void Start() {
            base.Start();
        }

        public override void SetSaveState(TorritroStateObject saveDict) {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict) {
            base.RestoreState(saveDict);
        }
    }
}
