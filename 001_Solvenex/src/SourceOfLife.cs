/*
 * Heals the owner by hpAddPercnet percent of max HP, rounded up, then destroys the prop.
 */
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    class SourceOfLife : PropActive
    {
        public int hpAddPercnet = 10;

        public override void Start()
        {
            base.Start();
        }

        public override void Use()
        {
            base.Use();
            // maxHp 355 at 10 percent gives 35.5, which rounds up to 36.
            var addHp = Mathf.CeilToInt(props.Owner.propertiesInspector.maxHp * hpAddPercnet / 100f);
            props.Owner.propertiesInspector.CurrentHp += addHp;
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerRestoreHP);
            props.DestorySelf();
        }
    }
}
