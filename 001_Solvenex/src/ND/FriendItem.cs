using TMPro;
using UnityEngine;

namespace ND {
    /// <summary>
    /// One row of the invite window: shows a friend's name, a highlight while selected, and sends
    /// the room invite through the friend's platform.
    /// </summary>
    public class FriendItem : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private GameObject selectedObj;

        private FriendInfo info;
        private bool hasInfo;

        public void SetInfo(FriendInfo friendInfo) {
            info = friendInfo;
            hasInfo = true;
            if (nameText != null) {
                nameText.text = friendInfo.FriendName;
            }
        }

        public void Selected() {
            if (selectedObj != null) {
                selectedObj.SetActive(true);
            }
        }

        public void UnSelected() {
            if (selectedObj != null) {
                selectedObj.SetActive(false);
            }
        }

        public void SendInvite() {
            if (hasInfo && info.PlatformInterface != null) {
                info.PlatformInterface.InviteFriendToRoom(info.ID);
            }
        }
    }
}
