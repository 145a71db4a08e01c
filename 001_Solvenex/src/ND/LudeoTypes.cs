/*
 * Shared types: an event enum, a platform enum, a friend record that ties an ID and name to the
 * platform interface it came from, and an interface for objects that write and restore save state
 * under a key.
 */
using UnityEngine;

namespace ND {
    public enum LudeoEvent {
        NormalKill, //0
        BossKill, //1
        DamageTaken, //2
        PlayerHPLost, //3
        PlayerSpecialAction, //4
        PlayerItemThrown, //5
        PlayerRestoreHP, //6
        PlayerJump, //7
        PlayerAttack, //8
        PlayerSkill, //9
        /// <summary>
        /// Explicit values fix the control events at 10 to 12, right after the ten gameplay events
        /// numbered 0 to 9.
        /// </summary>
        EndLudeoEvent = 10,
        PauseLudeoEvent = 11,
        ResumeLudeoEvent = 12
    }

    public enum Platform {
        Steam, Epic, NONE
    }

    public struct FriendInfo {
        public string ID;
        public Platform Platform;
        public string FriendName;
        public IPlatformInterface PlatformInterface;
    }

    public interface IStateSaveable {
        void SetSaveState(DrareRix.TorritroStateObject saveDict);
        void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict);
        void RestoreState(DrareRix.TorritroStateObjectRestore saveDict);
        GameObject GetRootObject();
        string GetKey();
    }
}
