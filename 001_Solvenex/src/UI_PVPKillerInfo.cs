/*
 * Adds one 30-by-30 kill icon per call, with each new icon placed further along x under this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
public class UI_PVPKillerInfo : MonoBehaviour
{
    public Sprite kill_image;
    private float Image_width = 30;

    // Use this for initialization
    void Start()
    {

    }

    public void AddKillNum(int kill_num)
    {

        GameObject gobj = new GameObject("Kill Image");
        Image image = gobj.AddComponent<Image>();
        image.sprite = kill_image;
        image.transform.SetParent(transform);
        // Position is based on kill_num, not the number of existing icons; kill 2 lands at x 60.
        image.transform.localPosition = new Vector3(kill_num * Image_width, 0, 0);
        image.transform.localScale = Vector3.one;
        image.rectTransform.sizeDelta = new Vector2(Image_width, Image_width);
    }

}
}
