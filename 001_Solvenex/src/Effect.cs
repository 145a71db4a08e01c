/*
 * Base class for pooled visual effects. can_reues marks an instance as finished so the effects
 * manager can return it to its cache. init clears that flag and plays the optional sound each time
 * the effect starts or is reused. The flag is also written to and read from save state.
 */
using System;
using DrareRix;

namespace Solvenex
{
    public class Effect : Entity
    {
        [NonSerialized]
        public bool can_reues = false;

        public string effect_se;
        // Use this for initialization
        protected override void Start () {
            base.Start ();
            // Start calls init, so a newly instantiated effect runs init without the manager
            // calling it.
            init();
        }
        
        public virtual void init()
        {
            can_reues = false;
            // Looks up DDSystem on the "system" GameObject when it has not been assigned.
            if (null == ddSystem)
                ddSystem = UnityEngine.GameObject.Find("system").GetComponent<DDSystem>();
            if (!effect_se.Equals(""))
            {
                ddSystem.audioMgr.playSoundEffect(effect_se, false, false, true);
            }
            
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("can_reues", can_reues);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("can_reues", out can_reues);
        }
    }
}
