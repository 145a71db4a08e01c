/*
 * Holds small enums for language, game mode, game state, game type and layer, plus a serializable
 * KeyBoardInfo struct that pairs a Unity sprite with a name. System is imported for the
 * Serializable attribute.
 */
using System;

namespace Solvenex
{
public enum GameLanguage
{
    English,
    SimplifiedChinese,
    Spanish,
    Russian,
    Japanese,
    German,
    Traditional_Chinese,
    Italian,
    French,
    None
}

public enum GameMode
{
    PVP_Butcher,
    PVP_Wealthy,
    PVP_Survival,
    PVP_ActiveProps,
    PVP_SameWeapon,
    PVP_SpecialStatus,
    PVE
}

public enum GameState
{
    Play,
    Pause
}

public enum GameType
{
    SingelPlayer,
    LocalMutilPlayer,
    OnlineMutilPlayer,
    LanMutilPlayer
}

public enum GeniusLayer
{
    Layer_1,
    Layer_2,
    Layer_3
}

[Serializable]
public struct KeyBoardInfo{
    public UnityEngine.Sprite sprite;
    public string name;
}
}
