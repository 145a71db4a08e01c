/*
 * Keeps the per-platform interfaces alive across scenes. Awake always sets up Steam and registers
 * it. Outside offline mode, Start first waits for the stored crossplay choice, then creates the
 * Epic manager only when crossplay is on and the game is not running in the editor.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using Solvenex;
using ND;
using UnityEngine;

public class PlatformManager : MonoBehaviour
{
    private string _crossPlatformString = "crossplay";

    [SerializeField] private GameObject _steamManager;
    [SerializeField] private GameObject _epicManager;
    /// <summary>
    /// Rebuilt empty in each Awake; EOSAuthorization adds Platform.Epic to it after a successful
    /// connect login.
    /// </summary>
    public static Dictionary<Platform, IPlatformInterface> PlatformInterfaces { get; private set; }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        PlatformInterfaces = new Dictionary<Platform, IPlatformInterface>();

        Instantiate(_steamManager);
        gameObject.AddComponent<SteamGameLobbyCtrl>();
        gameObject.AddComponent<SteamSensitiveFilterCtrl>();
        PlatformInterfaces.Add(Platform.Steam, new SteamPlatform());
        Debug.Log("Initialize Steam");
    }

    IEnumerator Start()
    {
        if (!NetworkMgr.gameLobbyCtrl.OfflineMode)
        {
            yield return new WaitUntil(() => PlayerPrefs.HasKey(_crossPlatformString));
        }

        if (PlayerPrefs.GetInt(_crossPlatformString) == (int)BoolNumber.Ture && !Application.isEditor)
        {
            Instantiate(_epicManager);
        }
    }
}
