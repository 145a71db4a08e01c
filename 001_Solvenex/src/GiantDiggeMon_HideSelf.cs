/*
 * Clips the monster's sprites at a height while its dig or tackle clip plays, writing hide_sign's
 * viewport y into the material of each SpriteRenderer in its hierarchy. After leaving those states
 * it writes 0, and needRefresh makes that reset happen only once.
 */
using UnityEngine;

namespace Solvenex
{
    public class GiantDiggeMon_HideSelf : MonoBehaviour
    {
        Animator animator;
        public Transform hide_sign;
        bool needRefresh;

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        private void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            var info = animator.GetCurrentAnimatorStateInfo(0);

            if (info.fullPathHash == Animator.StringToHash("Base Layer.dig")
                || info.fullPathHash == Animator.StringToHash("Base Layer.tackle"))
            {
                var _viewPos = Camera.main.WorldToViewportPoint(hide_sign.position);

                //需要从根开始网下切，否则某些带Renderer组件的半透明图像是不能被clip掉的
                setClipY(transform, _viewPos.y);

                needRefresh = true;
            }
            else
            {
                if (needRefresh)
                {
                    needRefresh = false;
                    setClipY(transform, 0f);
                }
            }
        }


        /// <summary>
        /// Walks depth-first from the given transform, so renderers on every descendant get the
        /// same _Down_y.
        /// </summary>
        void setClipY(Transform t, float y) {
            var r = t.GetComponent<SpriteRenderer>();
            if (r != null)
            {
                r.material.SetFloat("_Down_y", y);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                setClipY(child, y);
            }
        }
    }
}
