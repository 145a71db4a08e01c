/*
 * Declares a MonoBehaviour in the Solvenex namespace that has no fields or methods of its own.
 */
using System.Collections;

using UnityEngine;
using ND;
using DG.Tweening;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Solvenex
{
public class MyMasterServer : MonoBehaviour
{
 
}
}
