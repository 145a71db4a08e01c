// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIStyle). Labels are accepted and drawn nowhere.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
    }
}
