using System;
using System.IO;
using System.Reflection;
using Photon.Pun;
using Solvenex;
using UnityEngine;

/// <summary>Scene building the job tests share: objects placed under a parent, serialized fields and texts set as a scene file would.</summary>
internal static class TestObjects
{
    public static GameObject Node(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>An object at the path under the parent (missing steps made on the way), given the components.</summary>
    public static GameObject NodeAt(GameObject parent, string path, params Type[] components)
    {
        Transform at = parent.transform;
        foreach (string step in path.Split('/'))
        {
            Transform next = at.Find(step);
            if (next == null) (next = new GameObject(step).transform).SetParent(at, false);
            at = next;
        }
        foreach (Type t in components) at.gameObject.AddComponent(t);
        return at.gameObject;
    }

    public static void Set(object target, string field, object value)
        => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy)
            .SetValue(target, value);

    /// <summary>The same text in every language.</summary>
    public static DictionaryOfGameLanguageAndString Text(string text)
    {
        var all = new DictionaryOfGameLanguageAndString();
        foreach (GameLanguage language in Enum.GetValues<GameLanguage>()) all[language] = text;
        return all;
    }

    /// <summary>
    /// The scene's Steam platform, lobby, main camera and "system" object holding the given managers; the managers are
    /// in place before DDSystem wakes and looks them up.
    /// </summary>
    public static DDSystem SteamGame(string prefabFolder, params (string path, Type type)[] managers)
    {
        GameObject steam = Resources.CreatePrefab(prefabFolder + "/SteamManager");
        steam.AddComponent<SteamManager>();
        var platform = new GameObject("PlatformManager");
        platform.SetActive(false);
        Set(platform.AddComponent<PlatformManager>(), "_steamManager", steam);
        platform.SetActive(true);
        NetworkMgr.gameLobbyCtrl = new GameObject("lobby").AddComponent<SteamGameLobbyCtrl>();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var root = new GameObject("system");
        root.SetActive(false);
        DDSystem system = root.AddComponent<DDSystem>();
        foreach (var (path, type) in managers) NodeAt(root, path, type);
        root.SetActive(true);
        return system;
    }

    /// <summary>
    /// Ends a test's game: DDSystem stays subscribed to quitting for the whole application, so this test's one is
    /// dropped; then Photon back online, a fresh engine and the test's data folder removed.
    /// </summary>
    public static void EndGame(DDSystem system)
    {
        if (system != null) Application.wantsToQuit -= (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), system, "WantsToQuit");
        PhotonNetwork.OfflineMode = false;
        EngineLoop.Reset();
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
    }
}
