using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Reads a text data file shipped under Resources (for example "Stages_List" or "PVPSceneList").
    /// A missing file gives an empty string, which the JSON readers turn into null.
    /// </summary>
    public static class SolvenexTextReader
    {
        public static string readTxt(string name)
        {
            TextAsset text = Resources.Load<TextAsset>(name);
            if (text == null)
            {
                Debug.LogError("text data not found: " + name);
                return "";
            }
            return text.text;
        }
    }
}
