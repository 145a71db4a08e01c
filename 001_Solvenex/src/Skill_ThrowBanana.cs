/*
 * A networked skill that scatters several banana fragments around the hero that owns it.
 * InitExtraObj runs its body only once, guarded by isHadSpawn, and starts a coroutine. The
 * coroutine spawns the bananas after 0.1 seconds and calls OnDestroy 0.5 seconds later. BornBanana
 * seeds Unity's Random with m_seed, so the count, directions and names follow from that seed, and
 * afterwards it restores the previous random state. Because isHadSpawn is saved and restored, a
 * restored object that has already spawned does not spawn again.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class Skill_ThrowBanana : ExtraObjInNet
    {
        public GameObject banana_prefab;
        public int banana_num;

        /// <summary>
        /// Found in Start and used only for its heros list. The inherited ddSystem supplies the
        /// fragment and stage managers below.
        /// </summary>
        DDSystem ddsystem;

        private bool isHadSpawn = false;

        protected override void Start()
        {
            base.Start();
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        protected override void InitExtraObj()
        {
            if (isHadSpawn == false)
            {
                isHadSpawn = true;
                base.InitExtraObj();
                StartCoroutine(BornBananaDelay());
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        IEnumerator BornBananaDelay()
        {
            yield return new WaitForSeconds(0.1f);
            BornBanana();
            yield return new WaitForSeconds(0.5f);
            OnDestroy();
        }

        private void BornBanana()
        {
            Hero owner = null;
            // The owner is the hero whose PhotonView equals owner_net. If no hero matches, nothing
            // spawns, but the coroutine still calls OnDestroy.
            foreach (Hero hero in ddsystem.heros)
            {
                if (owner_net == hero.GetComponent<PhotonView>())
                {
                    owner = hero;
                }
            }
            if (null == owner)
            {
                return;
            }
            //生成散落的香蕉
            Random.State m_state = Random.state;
            Random.InitState(m_seed);
            // The integer Range excludes its maximum, so the +1 makes banana_num inclusive.
            // Example: banana_num 5 gives 3, 4 or 5 bananas.
            int throw_num = Random.Range(3, banana_num + 1);
            for (int throw_index = 0; throw_index < throw_num; throw_index++)
            {
                //生成位置与方向
                Vector3 born_pos = owner.transform.localPosition;
                born_pos.x -= owner.getDir() * 0.1f;
                Vector3 force = new Vector3(0f, 0.5f, 0f);

                float temp_z = Random.Range(-3f, 3f);
                // The first three bananas are forced into left, middle and right z bands so they
                // always spread out. Later bananas use the full -3..3 range.
                if (throw_index == 0)
                {
                    temp_z = Random.Range(-3f, -2f);
                }
                else if (throw_index == 1)
                {
                    temp_z = Random.Range(-1f, 1f);
                }
                else if (throw_index == 2)
                {
                    temp_z = Random.Range(2f, 3f);
                }
                float move_percent = Mathf.Abs(owner.moveHandler.offset_x);
                // Lerp clamps its fraction. An offset_x magnitude of 0 gives 3, 5 gives 0.5, and
                // 10 or more gives -2.
                float temp_x_get = Mathf.Lerp(3f, -2f, move_percent / 10f);
                float temp_x = 0;
                // A non-negative bound draws from [bound, 3), and a negative one from [-2, bound).
                // The result is negated and multiplied by getDir(), so positive draws go against
                // that direction.
                if (temp_x_get >= 0)
                {
                    temp_x = -Random.Range(temp_x_get, 3) * owner.getDir();
                }
                else
                {
                    temp_x = -Random.Range(-2, temp_x_get) * owner.getDir();
                }

                Vector3 throwForce = new Vector3(temp_x, 0.8f, temp_z);
                //生成香蕉
                GameObject new_banana = ddSystem.fragmentMgr.GetFragment(banana_prefab.name).gameObject;
                // The seed and index suffix gives each banana from one throw a distinct name.
                new_banana.name = new_banana.name + "_" + m_seed.ToString() + throw_index.ToString();
                new_banana.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                new_banana.transform.localPosition = born_pos;
                new_banana.GetComponent<PhysicalSimulate>().Init(force, throwForce, false);

            }
            Random.state = m_state;
        }


        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("banana_num", this.banana_num);
            saveDict.SetAttribute("isHadSpawn", this.isHadSpawn);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("banana_num", out banana_num);
            saveDict.TryGetAttribute("isHadSpawn", out isHadSpawn);
        }
    }
}
