/*
 * An empty MonoBehaviour subclass; it declares no fields or methods.
 */
using UnityEngine;
namespace Solvenex
{
    public class LostPendentMonster : MonoBehaviour
    {
    }
}
