/*
 * Extension methods that give DrareRix.TorritroStateObjectRestore and
 * DrareRix.TorritroStateComponentRestore a ref form of TryGetAttribute. There is one overload per
 * type read: int, float, double, bool, string, Vector3 and Quaternion, for each of the two restore
 * types. Each reads into a local through the out method and copies it to the ref argument only
 * when that call returns true. A caller can therefore fill a field with its default and pass the
 * field straight in.
 */
using UnityEngine;

/// <summary>
/// ref reads over the SDK's out reads: a missing key leaves the caller's value unchanged.
/// </summary>
public static class TorritroRestoreRefReads {
    /// <summary>
    /// Example: with value set to 3 and no attribute of that name, the call returns false and value
    /// is still 3; with a stored 7 it returns true and value becomes 7.
    /// </summary>
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref int value) { if (!s.TryGetAttribute(name, out int v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref float value) { if (!s.TryGetAttribute(name, out float v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref double value) { if (!s.TryGetAttribute(name, out double v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref bool value) { if (!s.TryGetAttribute(name, out bool v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref string value) { if (!s.TryGetAttribute(name, out string v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref Vector3 value) { if (!s.TryGetAttribute(name, out Vector3 v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateObjectRestore s, string name, ref Quaternion value) { if (!s.TryGetAttribute(name, out Quaternion v)) return false; value = v; return true; }
    /// <summary>
    /// Same seven types for component restores. The argument must be passed with ref: C# looks at
    /// instance methods first, so an out argument binds to the restore's own method instead.
    /// </summary>
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref int value) { if (!s.TryGetAttribute(name, out int v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref float value) { if (!s.TryGetAttribute(name, out float v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref double value) { if (!s.TryGetAttribute(name, out double v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref bool value) { if (!s.TryGetAttribute(name, out bool v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref string value) { if (!s.TryGetAttribute(name, out string v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref Vector3 value) { if (!s.TryGetAttribute(name, out Vector3 v)) return false; value = v; return true; }
    public static bool TryGetAttribute(this DrareRix.TorritroStateComponentRestore s, string name, ref Quaternion value) { if (!s.TryGetAttribute(name, out Quaternion v)) return false; value = v; return true; }
}
