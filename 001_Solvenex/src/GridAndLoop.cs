using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Recycled vertical list: the grid's children are a pool of cells, one per row, and the grid
    /// itself is the scrolled content. WrapContent places the pool on the rows shown at the current
    /// scroll position and calls onInitializeItem for each cell with its pool index (wrapIndex) and
    /// the row it now shows (realIndex). Rows at or past maxIndex are still reported; the owner
    /// ignores them.
    /// </summary>
    public class GridAndLoop : MonoBehaviour
    {
        public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

        public OnInitializeItem onInitializeItem;

        public int maxIndex;
        public float itemSize = 66f;

        public void WrapContent()
        {
            RectTransform content = transform as RectTransform;
            int childCount = transform.childCount;
            float scroll_y = content != null ? content.anchoredPosition.y : 0f;
            int firstRow = Mathf.FloorToInt(scroll_y / itemSize);
            firstRow = Mathf.Clamp(firstRow, 0, Mathf.Max(0, maxIndex - childCount));

            for (int i = 0; i < childCount; i++)
            {
                Transform cell = transform.GetChild(i);
                int realIndex = firstRow + i;
                Vector3 pos = cell.localPosition;
                cell.localPosition = new Vector3(pos.x, -(realIndex + 0.5f) * itemSize, pos.z);
                if (onInitializeItem != null)
                {
                    onInitializeItem(cell.gameObject, i, realIndex);
                }
            }
        }
    }
}
