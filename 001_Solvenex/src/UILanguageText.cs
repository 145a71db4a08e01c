/*
 * A component whose Awake is empty, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class UILanguageText : MonoBehaviour
    {
        void Awake()
        {
        }
    }
}
