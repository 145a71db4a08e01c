/*
 * Pools debuff objects of nine types, each with its own prefab and list. GetDebuffByType hands out
 * the first pooled entry whose canReuse flag is true, or else instantiates that type's prefab and
 * adds it to the pool; in both cases it calls reuseDebuff and activates the object. Update
 * recycles entries: once one has spent more than 2 seconds of frames over, not reusable and not
 * awaiting init, it gets setCanReuse and is parked inactive under this object. GetDebuffName maps
 * a type to its prefab's name. Awake creates the lists, so it must run before Update or either
 * public method.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class DebuffMgr : MonoBehaviour
    {
        /// <summary>
        /// Prefabs are instantiated on demand when a type's pool holds no reusable entry. Their
        /// names are what GetDebuffName returns, and pooled instances carry the same names.
        /// </summary>
        [SerializeField]
        private GameObject debuff_poinsoned_prefab;
        [SerializeField]
        private GameObject debuff_burned_prefab;
        [SerializeField]
        private GameObject debuff_freezing_prefab;
        [SerializeField]
        private GameObject debuff_electrical_preafb;
        [SerializeField]
        private GameObject debuff_confused_prefab;
        [SerializeField]
        private GameObject debuff_slippery_prefab;
        [SerializeField]
        private GameObject debuff_frozen_prefab;
        [SerializeField]
        private GameObject debuff_bleeding_prefab;
        [SerializeField]
        private GameObject debuff_petrochemical_prefab;

        /// <summary>
        /// One pool per type. Entries are added only by the getters, and the only removals are of
        /// null entries in Update, so a pool does not shrink while its objects exist.
        /// </summary>
        private List<DebuffPoinsoned> poinsoned_objs;
        private List<DebuffBurned> burned_objs;
        private List<DebuffFreezing> freezing_objs;
        private List<DebuffElectrical> electrical_objs;
        private List<DebuffConfused> confused_objs;
        private List<DebuffSlippery> slippery_objs;
        private List<DebuffFrozen> frozen_objs;
        private List<DebuffBleeding> bleeding_objs;
        private List<DebuffPetrochemical> petrochemical_objs;

        /// <summary>
        /// Keeps the oversized-pool message to one per manager instance.
        /// </summary>
        private bool hasReportError;

        void Awake()
        {
            // The lists are created in Awake, which Unity runs before this component's Start and
            // Update.
            poinsoned_objs = new List<DebuffPoinsoned>();
            burned_objs = new List<DebuffBurned>();
            freezing_objs = new List<DebuffFreezing>();
            electrical_objs = new List<DebuffElectrical>();
            confused_objs = new List<DebuffConfused>();
            slippery_objs = new List<DebuffSlippery>();
            frozen_objs = new List<DebuffFrozen>();
            bleeding_objs = new List<DebuffBleeding>();
            petrochemical_objs = new List<DebuffPetrochemical>();
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // List.Remove takes out only the first null of each list per frame, which is why every
            // loop below still checks its entry for null.
            poinsoned_objs.Remove(null);
            burned_objs.Remove(null);
            freezing_objs.Remove(null);
            confused_objs.Remove(null);
            slippery_objs.Remove(null);
            frozen_objs.Remove(null);
            bleeding_objs.Remove(null);
            petrochemical_objs.Remove(null);

            // Typed as the base Debuff because the recycling test only touches base members.
            Debuff tempDe = null;
            // The poisoned pool comes first; the same three-part test, timer and parking steps
            // repeat for every list below.
            for (int i = 0; i < poinsoned_objs.Count; i++)
            {
                tempDe = poinsoned_objs[i];

                // An entry counts toward recycling only in frames where it is over, not yet
                // reusable and not waiting for init.
                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    // The timer must pass 2 seconds in total: at 60 frames per second that takes
                    // roughly 120 qualifying frames. This loop never resets the timer, so time
                    // gathered before an entry stops qualifying still counts.
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        // Parenting under the manager at local origin and deactivating keeps idle
                        // entries out of play until a getter activates them again.
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Burned debuffs are recycled under the same rule and 2-second delay.
            for (int i = 0; i < burned_objs.Count; i++)
            {
                tempDe = burned_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Freezing debuffs get the same test and the same parking under the manager.
            for (int i = 0; i < freezing_objs.Count; i++)
            {
                tempDe = freezing_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Electrical debuffs are walked with the same recycling test as the other lists.
            for (int i = 0; i < electrical_objs.Count; i++)
            {
                tempDe = electrical_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Confused debuffs are recycled after the same accumulated 2 seconds.
            for (int i = 0; i < confused_objs.Count; i++)
            {
                tempDe = confused_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Slippery debuffs follow the identical recycling steps.
            for (int i = 0; i < slippery_objs.Count; i++)
            {
                tempDe = slippery_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // For frozen debuffs, setCanReuse dispatches to DebuffFrozen's override, which also
            // clears its saved materials and freeze flags.
            for (int i = 0; i < frozen_objs.Count; i++)
            {
                tempDe = frozen_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Bleeding debuffs are recycled the same way.
            for (int i = 0; i < bleeding_objs.Count; i++)
            {
                tempDe = bleeding_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Petrochemical debuffs, the last list, are recycled the same way.
            for (int i = 0; i < petrochemical_objs.Count; i++)
            {
                tempDe = petrochemical_objs[i];

                if (null != tempDe && tempDe.isOver && !tempDe.canReuse
                    && !tempDe.NeedInit)
                {
                    tempDe.canReuse_timer += Time.deltaTime;
                    if (tempDe.canReuse_timer > 2f)
                    {
                        tempDe.setCanReuse();
                        tempDe.transform.parent = transform;
                        tempDe.transform.localPosition = Vector3.zero;
                        tempDe.gameObject.SetActive(false);
                    }
                }
            }

            // Warns once when any of the seven lists tested below holds more than 100 entries.
            // Pools grow only when no entry is reusable, so a large count means many debuffs of
            // that type were taken without becoming reusable again.
            if (!hasReportError)
            {
                if (
                    poinsoned_objs.Count > 100 || burned_objs.Count > 100 || freezing_objs.Count > 100
                || electrical_objs.Count > 100 || confused_objs.Count > 100 || slippery_objs.Count > 100
                || frozen_objs.Count > 100
                    )
                {
                    hasReportError = true;
                    Debug.Log("DebuffMgr objs count is too many. May be a Bug! ");
                }
            }
        }

        /// <summary>
        /// Dispatches to the getter for the type; de stays null, and null is returned, for a type
        /// with no case.
        /// </summary>
        public Debuff GetDebuffByType(Debuff.DebuffType debuffType)
        {
            Debuff de = null;
            switch (debuffType)
            {
                case Debuff.DebuffType.Burned:
                    {
                        de = getDebuffBurnedInCache();
                    }
                    break;
                case Debuff.DebuffType.Electrical:
                    {
                        de = getDebuffElectricalInCache();
                    }
                    break;
                case Debuff.DebuffType.Freezing:
                    {
                        de = getDebuffFreezingInCache();
                    }
                    break;
                case Debuff.DebuffType.Poisoned:
                    {
                        de = getDebuffPoinsonedInCache();
                    }
                    break;
                case Debuff.DebuffType.Confused:
                    {
                        de = getDebuffConfusedInCache();
                    }
                    break;
                case Debuff.DebuffType.Slippery:
                    {
                        de = getDebuffSlipperyInCache();
                    }
                    break;
                case Debuff.DebuffType.Frozen:
                    {
                        de = getDebuffFrozenInCache();
                    }
                    break;
                case Debuff.DebuffType.Bleeding:
                    {
                        de = getDebuffBleedingInCache();
                    }
                    break;
                case Debuff.DebuffType.Petrochemical:
                    {
                        de = getDebuffPetrochemicalInCache();
                    }
                    break;
            }
            return de;
        }

        /// <summary>
        /// Scans in list order, so the earliest-added entry whose canReuse is true wins; null
        /// entries are skipped.
        /// </summary>
        private DebuffPoinsoned getDebuffPoinsonedInCache()
        {
            DebuffPoinsoned de = null;
            for (int i = 0; i < poinsoned_objs.Count; i++)
            {
                var tempDe = poinsoned_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            // Only when no entry qualifies is a new instance made and added to the pool.
            if (null == de)
            {
                // Unity appends "(Clone)" to instantiated names; stripping it makes the instance
                // name equal the prefab name GetDebuffName reports. No parent is given, so the new
                // object starts at the scene root.
                de = Instantiate(debuff_poinsoned_prefab).GetComponent<DebuffPoinsoned>();
                de.name = de.name.Replace("(Clone)", "");
                poinsoned_objs.Add(de);
            }

            // Reused and newly made entries both reach these two calls, so callers get an object
            // that has had reuseDebuff called and is active.
            de.reuseDebuff();
            de.gameObject.SetActive(true);

            return de;
        }

        /// <summary>
        /// Burned getter, with the same first-reusable-or-instantiate pattern drawing on
        /// debuff_burned_prefab.
        /// </summary>
        private DebuffBurned getDebuffBurnedInCache()
        {
            DebuffBurned de = null;
            for (int i = 0; i < burned_objs.Count; i++)
            {
                var tempDe = burned_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_burned_prefab).GetComponent<DebuffBurned>();
                de.name = de.name.Replace("(Clone)", "");
                burned_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Freezing getter, using debuff_freezing_prefab when the pool has no reusable entry.
        /// </summary>
        private DebuffFreezing getDebuffFreezingInCache()
        {
            DebuffFreezing de = null;
            for (int i = 0; i < freezing_objs.Count; i++)
            {
                var tempDe = freezing_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_freezing_prefab).GetComponent<DebuffFreezing>();
                de.name = de.name.Replace("(Clone)", "");
                freezing_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Electrical getter; new instances come from debuff_electrical_preafb.
        /// </summary>
        private DebuffElectrical getDebuffElectricalInCache()
        {
            DebuffElectrical de = null;
            for (int i = 0; i < electrical_objs.Count; i++)
            {
                var tempDe = electrical_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_electrical_preafb).GetComponent<DebuffElectrical>();
                de.name = de.name.Replace("(Clone)", "");
                electrical_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Confused getter, with the same search order from the oldest pooled entry.
        /// </summary>
        private DebuffConfused getDebuffConfusedInCache()
        {
            DebuffConfused de = null;
            for (int i = 0; i < confused_objs.Count; i++)
            {
                var tempDe = confused_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_confused_prefab).GetComponent<DebuffConfused>();
                de.name = de.name.Replace("(Clone)", "");
                confused_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Slippery getter, with identical search, instantiate, reuseDebuff and activate steps.
        /// </summary>
        private DebuffSlippery getDebuffSlipperyInCache()
        {
            DebuffSlippery de = null;
            for (int i = 0; i < slippery_objs.Count; i++)
            {
                var tempDe = slippery_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_slippery_prefab).GetComponent<DebuffSlippery>();
                de.name = de.name.Replace("(Clone)", "");
                slippery_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Frozen getter, instantiating debuff_frozen_prefab when needed.
        /// </summary>
        private DebuffFrozen getDebuffFrozenInCache()
        {
            DebuffFrozen de = null;
            for (int i = 0; i < frozen_objs.Count; i++)
            {
                var tempDe = frozen_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_frozen_prefab).GetComponent<DebuffFrozen>();
                de.name = de.name.Replace("(Clone)", "");
                frozen_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Bleeding getter, following the same pooling steps.
        /// </summary>
        private DebuffBleeding getDebuffBleedingInCache()
        {
            DebuffBleeding de = null;
            for (int i = 0; i < bleeding_objs.Count; i++)
            {
                var tempDe = bleeding_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_bleeding_prefab).GetComponent<DebuffBleeding>();
                de.name = de.name.Replace("(Clone)", "");
                bleeding_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Petrochemical getter, following the same pooling steps.
        /// </summary>
        private DebuffPetrochemical getDebuffPetrochemicalInCache()
        {
            DebuffPetrochemical de = null;
            for (int i = 0; i < petrochemical_objs.Count; i++)
            {
                var tempDe = petrochemical_objs[i];
                if (null != tempDe && tempDe.canReuse == true)
                {
                    de = tempDe;
                    break;
                }
            }
            if (null == de)
            {
                de = Instantiate(debuff_petrochemical_prefab).GetComponent<DebuffPetrochemical>();
                de.name = de.name.Replace("(Clone)", "");
                petrochemical_objs.Add(de);
            }

            de.reuseDebuff();
            de.gameObject.SetActive(true);
            return de;
        }

        /// <summary>
        /// Returns the prefab name for the type, which matches the names of pooled instances, or an
        /// empty string for a type with no case.
        /// </summary>
        public string GetDebuffName(Debuff.DebuffType debug_type)
        {

            string strDebuffName = "";
            switch (debug_type)
            {
                case Debuff.DebuffType.Burned:
                    {
                        strDebuffName = this.debuff_burned_prefab.name;
                        break;
                    }
                case Debuff.DebuffType.Confused:
                    {
                        strDebuffName = this.debuff_confused_prefab.name;
                        break;
                    }
                case Debuff.DebuffType.Electrical:
                    {
                        strDebuffName = this.debuff_electrical_preafb.name;
                        break;
                    }
                case Debuff.DebuffType.Freezing:
                    {
                        strDebuffName = this.debuff_freezing_prefab.name;
                        break;
                    }
                case Debuff.DebuffType.Poisoned:
                    {
                        strDebuffName = this.debuff_poinsoned_prefab.name;
                        break;
                    }
                case Debuff.DebuffType.Slippery:
                    {
                        strDebuffName = this.debuff_slippery_prefab.name;
                        break;
                    }

                case Debuff.DebuffType.Bleeding:
                    {
                        strDebuffName = debuff_bleeding_prefab.name;
                        break;
                    }

                case Debuff.DebuffType.Frozen:
                    {
                        strDebuffName = debuff_frozen_prefab.name;
                        break;
                    }

                case Debuff.DebuffType.Petrochemical:
                    {
                        strDebuffName = debuff_petrochemical_prefab.name;
                        break;
                    }

            }
            return strDebuffName;
        }
    }

}
