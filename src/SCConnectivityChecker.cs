using GameCommon;
using UnityEngine;

/// <summary>
/// The game's one ConnectivityChecker, on its own object that survives scene loads; each data
/// event it reports is logged.
/// </summary>
public static class SCConnectivityChecker {

    private static ConnectivityChecker checker;

    public static ConnectivityChecker instance {
        get {
            if (!checker) {
                var checkerObject = new GameObject("SCConnectivityChecker");
                Object.DontDestroyOnLoad(checkerObject);
                checker = checkerObject.AddComponent<ConnectivityChecker>();
                checker.OnDataEvent.AddListener(data => Debug.Log(StringUtils.ToPrettyString(data)));
            }
            return checker;
        }
    }
}
