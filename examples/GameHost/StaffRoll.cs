using Solvenex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Host
    {
        /// <summary>
        /// Options' staff roll, "Staff", hidden: its title, the credit groups (a name and a content text each) in the
        /// content it scrolls, and the back button in its own holder, which the story's credits hide.
        /// </summary>
        private static void StaffRoll(GameObject setting)
        {
            GameObject staff = Node(setting, "Staff", typeof(StaffUI));
            var ui = staff.GetComponent<StaffUI>();
            Node(staff, "staff_name_text", typeof(TextMeshProUGUI));
            GameObject content = Node(Node(staff, "Content_View"), "content", typeof(RectTransform));
            foreach (string group in new[] { "develop", "music", "publisher", "localization" })
            {
                GameObject groupObj = Node(content, group);
                foreach (string text in new[] { "name_text", "content_text" }) Node(groupObj, text, typeof(TextMeshProUGUI));
            }
            ui.content_obj = content.GetComponent<RectTransform>();
            ui.back_btn = Node(Node(staff, "back"), "back_btn", typeof(Image)).GetComponent<Image>();
            staff.SetActive(false);
        }
    }
}
