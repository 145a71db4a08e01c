/*
 * An Entity with a flying flag; Start runs the base setup and Update does nothing.
 */
using UnityEngine;

namespace Solvenex
{
    public class DraggableEntity : Entity
    {
        [HideInInspector]
        public bool m_isFlying;


        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
        }
    }
}
