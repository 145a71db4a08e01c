/*
 * Pools PhysicalSimulate fragments as children of this object. Start pre-spawns 25 copies of the
 * first prefab and marks them available. GetFragment finds a prefab by name and turns the first
 * available pooled instance into a copy of it with Clone; otherwise it spawns a new instance,
 * which joins the pool. Each frame, Update returns fragments to the pool one second after they
 * finish, by reparenting, centring and deactivating them. It also destroys ten children whenever
 * there are more than 50.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class FragmentMgr : MonoBehaviour
    {
        public List<PhysicalSimulate> fragmentPrefabList;
        /// <summary>
        /// Every instance this manager created, busy or idle; isCanReuse tells them apart.
        /// </summary>
        private List<PhysicalSimulate> reuseFragmentList;
        /// <summary>
        /// Prefabs listed here always get a fresh instance rather than a pooled one.
        /// </summary>
        public List<PhysicalSimulate> specialPrefabList;

        protected void Start()
        {
            reuseFragmentList = new List<PhysicalSimulate>();
            InitFragment();
        }

        private void InitFragment()
        {
            for (int i = 0; i < 25; i++)
            {
                PhysicalSimulate fragment = Instantiate(fragmentPrefabList[0]);
                reuseFragmentList.Add(fragment);
                fragment.transform.parent = transform;
                fragment.transform.name = fragment.transform.name.Replace("(Clone)", "");
                fragment.SetCanReuse();
            }
        }

        void Update()
        {
            // Destroy takes effect at the end of the frame, so child indices stay stable through
            // this loop. The ten lowest-indexed children are removed whether they are idle or
            // busy.
            if(transform.childCount > 50)
            {
                for(int i = 0; i < 10; i++)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
            }
            // List.Remove drops only the first destroyed entry per frame; the null check inside
            // the loop covers any others.
            reuseFragmentList.Remove(null);
            for (int i = 0; i < reuseFragmentList.Count; i++)
            {
                PhysicalSimulate ph = reuseFragmentList[i];
                // Only finished fragments that have been launched and are not already idle count
                // down; after more than one second they go back to the pool.
                if (null != ph && ph.isOver && !ph.isNeedInit && !ph.isCanReuse)
                {
                    ph.reuseTimer += Time.deltaTime;
                    if(ph.reuseTimer > 1.0f)
                    {
                        ph.SetCanReuse();
                        ph.transform.parent = transform;
                        ph.transform.localPosition = Vector3.zero;
                        ph.gameObject.SetActive(false);
                    }
                }
            }
        }

        public PhysicalSimulate GetFragment(string frag_name)
        {
            PhysicalSimulate fragment = null;
            PhysicalSimulate pfb_inst = null;
            bool isNeedCreate = true;
            int prefab_size = fragmentPrefabList.Count;
            for (int i = 0; i < prefab_size; i++)
            {
                if (fragmentPrefabList[i].name.Equals(frag_name))
                {
                    pfb_inst = fragmentPrefabList[i];
                    break;
                }
            }
            // Special prefabs skip the pool search, so isNeedCreate stays true.
            if (specialPrefabList.Contains(pfb_inst))
            {
                isNeedCreate = true;
            }
            else
            {
                int reuse_size = reuseFragmentList.Count;
                for (int i = 0; i < reuse_size; i++)
                {
                    fragment = reuseFragmentList[i];
                    if (null != fragment && fragment.isCanReuse && null != pfb_inst)
                    {
                        fragment.Clone(pfb_inst);
                        fragment.Reuse();
                        isNeedCreate = false;
                        break;
                    }
                }
            }
            // New instances, special ones included, join the pool, so later calls may recycle them
            // as a copy of any prefab.
            if (isNeedCreate)
            {
                fragment = Instantiate(pfb_inst);
                fragment.Reuse();
                reuseFragmentList.Add(fragment);
                fragment.transform.name = fragment.transform.name.Replace("(Clone)", "");
            }
            // Pooled instances were deactivated when recycled, so they are switched back on here.
            fragment.gameObject.SetActive(true);
            return fragment;
        }
    }
}
