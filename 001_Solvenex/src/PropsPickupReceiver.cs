/*
 * Instantiates the configured prefab when PickupProps is called, and strips the "(Clone)" suffix
 * so the instance carries the prefab's name.
 */
using System;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class PropsPickupReceiver : MonoBehaviour
    {
        public GameObject instantiate_prefab;

        [DoNotRenameAttribute]
        public void PickupProps()
        {
            GameObject instance = GameObject.Instantiate(instantiate_prefab);
            instance.transform.name = instance.transform.name.Replace("(Clone)", "");
        }
    }
}
