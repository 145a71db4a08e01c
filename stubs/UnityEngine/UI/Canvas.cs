// Stand-in for the Unity engine and uGUI: Canvas, RectTransform and GraphicRaycaster. They hold their values and lay out nothing.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public static void ForceUpdateCanvases() { }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : EventSystems.UIBehaviour
    {
    }
}
