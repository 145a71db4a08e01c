/*
 * Pools money-effect objects loaded from the UI/MoneyEffect resource. GetMoneyValue reactivates
 * and returns the first inactive pooled object, or instantiates a new one under this transform
 * when every pooled object is active. An object becomes reusable once it is deactivated. Start
 * must run before the first request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class MoneyValueMgr : MonoBehaviour
    {
        List<GameObject> m_effectList ;
        GameObject moneyEffectObj;
        void Start()
        {
            m_effectList = new List<GameObject>();
            moneyEffectObj = Resources.Load("UI/MoneyEffect") as GameObject;
        }

        public GameObject GetMoneyValue()
        {
            int m_count = m_effectList.Count;
            for (var i = 0; i < m_count; i++)
            {
                if (!m_effectList[i].activeSelf)
                {
                    m_effectList[i].SetActive(true);
                    return m_effectList[i];
                }
            }
            GameObject effect = Instantiate(moneyEffectObj);
            m_effectList.Add(effect);
            effect.transform.SetParent(transform);
            effect.transform.localScale = Vector3.one;
            return effect;
        }
    }
}
