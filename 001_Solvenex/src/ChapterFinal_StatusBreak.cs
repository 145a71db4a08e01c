/*
 * Component with an inspector reference to ChapterFinal_OpenSecretDoor and an empty ItemDrop
 * method.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class ChapterFinal_StatusBreak : MonoBehaviour
    {
        public ChapterFinal_OpenSecretDoor openDoor;

        void ItemDrop()
        {
            
        }
    }

}
