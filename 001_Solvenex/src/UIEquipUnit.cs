/*
 * Shows an item in a cell as a live copy of the item's GameObject instead of a sprite. The copy is
 * moved to the UI layer and given the supplied material, its behaviours are removed, and it is
 * scaled so the icon's larger side fits iconMaxSize.
 */
using UnityEngine;
using TMPro;

namespace Solvenex
{
    public class UIEquipUnit : UIItemUnit
    {
        public Transform icon_transform;
        public Material material;
        public override void SetItem(Item item, int num)
        {
            if (item == null)
            {
                // A null item leaves the cell exactly as it was, including the previous item
                // reference.
                return;
            }
            this.item = item;
            if (icon_transform.childCount > 0)
            {
                // Only the first child is removed, and Destroy is deferred to the end of the
                // frame, so the old copy still exists while the new one is added.
                Destroy(icon_transform.GetChild(0).gameObject);
            }

            if (num > 1)
            {
                num_text.enabled = true;
                num_text.text = num + "";
            }
            else
            {
                num_text.enabled = false;
            }

            //缩放贴图
            Rect r = item.icon.rect;
            float scale = 1;
            if (r.width > iconMaxSize)
            {
                // The width is cast to float, so the division is floating-point. For example, a
                // 140-wide icon gives 0.5 and a final local scale of 40.
                scale = iconMaxSize / r.width;
            }
            else if (r.height > iconMaxSize)
            {
                scale = iconMaxSize / r.height;
            }

            GameObject copy_obj = Instantiate(item.gameObject);
            GameObjectProcessor.ChangeObjectLayer(copy_obj, "UI", "UI", material, 2);
            copy_obj.transform.parent = icon_transform;
            copy_obj.transform.localPosition = new Vector3(0, 0, -1);
            copy_obj.transform.localScale = new Vector3(scale * 80, scale * 80, 1);
            //复制出来的物品需要去掉一些不必要的组件
            foreach (var comp in copy_obj.GetComponents<MonoBehaviour>())
            {
                Destroy(comp);
            }
        }
    }
}
