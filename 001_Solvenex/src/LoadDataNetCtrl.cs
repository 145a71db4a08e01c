/*
 * Waits half a second after start, then asks the game data manager on the system object to sync
 * data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class LoadDataNetCtrl : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(DelayLoadData());
        }

        IEnumerator DelayLoadData()
        {
            yield return new WaitForSeconds(0.5f);

            GameObject.Find("system").GetComponent<DDSystem>().gameDataMgr.SyncData();
        }
    }
}
