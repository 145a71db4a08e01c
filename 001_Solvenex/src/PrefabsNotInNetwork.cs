/*
 * Inspector-assigned direct references to local effect and tip prefabs for arrow and ball imbues
 * and the free-to-buy tip.
 */
using System.Net.NetworkInformation;
using UnityEngine;
namespace Solvenex
{
    public class PrefabsNotInNetwork : MonoBehaviour
    {
        public GameObject ImbueFireArrow_prefab;
        public GameObject ImbueIceArrow_prefab;
        public GameObject ImbuePoisonArrow_prefab;
        public GameObject ImbueElectricArrow_prefab;
        public GameObject ImbueFireBall_prefab;
        public GameObject ImbueIceBall_prefab;
        public GameObject ImbuePoisonBall_prefab;
        public GameObject ImbueElectricBall_prefab;
        public GameObject FreeToBuyTip_prefab;
    }
}
