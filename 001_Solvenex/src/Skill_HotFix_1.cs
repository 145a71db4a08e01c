/*
 * Its Start, InitExtraObj and Update overrides only call the base versions, and its three private
 * functions have empty bodies, so it behaves exactly like ExtraObjInNet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class Skill_HotFix_1 : ExtraObjInNet
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
        }

        protected override void Update()
        {
            base.Update();
        }

        private void Function_1()
        {

        }

        private void Function_2()
        {

        }

        private void Function_3()
        {

        }
    }
}
