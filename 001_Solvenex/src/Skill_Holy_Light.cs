/*
 * Adds nothing beyond ExtraObjInNet; Start and Update only call the base versions.
 */
using UnityEngine;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_Holy_Light : ExtraObjInNet
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();

        }


    }
}
