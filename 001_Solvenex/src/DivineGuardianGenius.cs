using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 守护神
    /// </summary>
    public class DivineGuardianGenius : Genius
    {
       
    }
}
