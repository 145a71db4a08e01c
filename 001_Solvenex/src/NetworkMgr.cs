/*
 * Shares three static references, typed NetworkGameLobbyCtrl, PunGameLobbyCtrl and
 * SensitiveWordFilterCtrl, that stay null until assigned.
 */
using UnityEngine;

namespace Solvenex
{
public static class NetworkMgr{
    static public NetworkGameLobbyCtrl gameLobbyCtrl;
    static public PunGameLobbyCtrl punGameLobbyCtrl;
    static public SensitiveWordFilterCtrl sensitiveWordFilter;
}
}
