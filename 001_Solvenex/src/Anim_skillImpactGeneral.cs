/*
 * Adds to FlyingObj one method, kept under its name, that retags the shadow's GameObject with a
 * given tag.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_skillImpactGeneral : FlyingObj
    {
        /// <summary>
        /// 改变作用到shadow上的tag
        /// </summary>
        /// <param name="tag"></param>
        [DoNotRename]
        public void ChangeShadowTag(string tag)
        {
            shadow.gameObject.tag = tag;
        }
    }
}
