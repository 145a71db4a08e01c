using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 大厅道具
    /// </summary>
    public class PropsCommon : MonoBehaviour
    {
        public Equipment.EquipAttribute attr;//设备类型
    }
}
