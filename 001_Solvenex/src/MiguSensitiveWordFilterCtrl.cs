/*
 * A sensitive-word filter variant that inherits all behaviour unchanged.
 */
using UnityEngine;

namespace Solvenex
{
    public class MiguSensitiveWordFilterCtrl : SensitiveWordFilterCtrl
    {

    }
}
