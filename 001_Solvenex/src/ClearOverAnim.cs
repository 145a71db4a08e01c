/*
 * Declares an empty MonoBehaviour that has no fields or behaviour.
 */
using UnityEngine;

namespace Solvenex
{
  public class ClearOverAnim : MonoBehaviour
  {
  }
}
