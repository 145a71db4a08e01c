// Stand-in for the Steamworks.NET SteamManager component: starts the SteamAPI stand-in on Awake,
// runs its callbacks each frame and shuts it down when destroyed.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private bool m_bInitialized;

    public static bool Initialized => s_instance != null && s_instance.m_bInitialized;

    protected virtual void Awake()
    {
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_bInitialized = SteamAPI.Init();
    }

    protected virtual void Update()
    {
        if (m_bInitialized) SteamAPI.RunCallbacks();
    }

    protected virtual void OnDestroy()
    {
        if (s_instance != this) return;
        s_instance = null;
        if (m_bInitialized) SteamAPI.Shutdown();
        m_bInitialized = false;
    }
}
