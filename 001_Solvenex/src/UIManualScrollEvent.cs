/*
 * Forwards UI scroll events to broadcast_obj as an OnMouseScroll message carrying scrollDelta; a
 * receiver is optional.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIManualScrollEvent : MonoBehaviour , IScrollHandler
{
    public GameObject broadcast_obj;

    public void OnScroll(PointerEventData eventData)
    {
        broadcast_obj.SendMessage("OnMouseScroll", eventData.scrollDelta, SendMessageOptions.DontRequireReceiver);
    }
}
