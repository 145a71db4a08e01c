/*
 * Pools DamageValue instances under this object. GetDamageValue hands out a reusable pooled entry
 * or instantiates the "UI/DamageValue" prefab. The entry is flagged as taken until its own
 * isCanReuse flag is set true again. Start must run first, because it creates the list and loads
 * the prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
public class DamageValueMgr : MonoBehaviour
{
    private List<DamageValue> m_valueList;

    private GameObject damageValueObj;

    void Start()
    {
        damageValueObj = Resources.Load("UI/DamageValue") as GameObject;
        m_valueList = new List<DamageValue>();
    }


    public DamageValue GetDamageValue()
    {
        DamageValue tempDamageValue;

        // Iterates backward so that removing destroyed entries does not skip the next item.
        for (int i = m_valueList.Count - 1; i >= 0; i--)
        {
            if (m_valueList[i] == null)
            {
                m_valueList.Remove(m_valueList[i]);
                continue;
            }

            if (m_valueList[i].isCanReuse)
            {
                m_valueList[i].isCanReuse = false;
                return m_valueList[i];
            }
        }


        GameObject damageObj = GameObject.Instantiate(damageValueObj);

        // The DamageValue sits on a child of the instantiated root, and that root is parented
        // here.
        tempDamageValue = damageObj.GetComponentInChildren<DamageValue>();

        m_valueList.Add(tempDamageValue);
        tempDamageValue.isCanReuse = false;

        damageObj.transform.SetParent(transform);

        damageObj.transform.localScale = Vector3.one;

        return tempDamageValue;

    }

}
}
