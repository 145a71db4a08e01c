/*
 * PlayStation lobby controller that keeps all base defaults unchanged.
 */
using DrareRix;
using UnityEngine;
using Photon.Pun;
using ND;

namespace Solvenex
{
    public class PS4GameLobbyCtrl : NetworkGameLobbyCtrl
    {
    }
}
