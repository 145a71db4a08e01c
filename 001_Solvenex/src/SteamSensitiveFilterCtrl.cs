/*
 * Inherits every filter method unchanged and adds no behaviour of its own.
 */
using Steamworks;
using UnityEngine;

namespace Solvenex
{
    public class SteamSensitiveFilterCtrl : SensitiveWordFilterCtrl
    {

    }
}
