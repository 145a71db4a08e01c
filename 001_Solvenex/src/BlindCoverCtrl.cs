/*
 * Draws a screen cover that follows its owner. It fades its sprite in, moves to the owner's
 * position each frame, and writes up to four heroes' screen positions into shader properties on
 * its material. Positions are divided by the camera's pixel size to give 0..1 fractions, and an
 * unset hero gets (10, 10), well outside that range. ToOver starts a fade-out that ends by
 * destroying the object, and losing the owner destroys it at once.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class BlindCoverCtrl : MonoBehaviour
    {
        [System.NonSerialized]
        public Transform owner;
        [System.NonSerialized]
        public Transform f_player;
        [System.NonSerialized]
        public Transform s_player;
        [System.NonSerialized]
        public Transform _3_player;
        [System.NonSerialized]
        public Transform _4_player;

        private SpriteRenderer sr;
        private bool isBegin;
        private bool isOver;
        /// <summary>
        /// Set by ToOver; while it is true the fade-in halts and alpha falls each frame.
        /// </summary>
        private bool toOver;

        // Use this for initialization
        void Start()
        {
            sr = transform.Find("noumenon").GetComponent<SpriteRenderer>();
            Color c = sr.color;
            c.a = 0f;
            // Starts fully transparent so the fade-in in Update begins from zero.
            sr.color = c;

            isOver = false;
            toOver = false;
            isBegin = true;

            // Reparented under the object named system when one is found; the cover's position
            // comes from the owner each frame, not from the parent.
            GameObject go = GameObject.Find("system");
            if (go != null)
            {
                transform.parent = go.transform;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (isOver)
            {
                return;
            }

            if (owner != null)
            {
                transform.position = owner.transform.position;
            }
            else
            {
                // Owner gone: the cover is destroyed immediately without fading, and isOver stops
                // further Updates.
                isOver = true;
                Destroy(gameObject);
                return;
            }

            if (isBegin && !toOver)
            {
                Color c = sr.color;
                // At 1.5 alpha per second the cover reaches full opacity in about 0.67 seconds.
                c.a += Time.deltaTime * 1.5f;
                if (c.a >= 1f)
                {
                    c.a = 1f;
                    isBegin = false;
                }
                sr.color = c;
            }

            if (f_player != null)
            {
                Vector3 pos = f_player.position;
                // Samples half a unit above the hero before converting to screen space. Dividing
                // by pixel width and height turns pixel coordinates into 0..1, e.g. x 960 on a
                // 1920-wide camera becomes 0.5.
                pos.y += 0.5f;
                Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
                screenPos.x /= Camera.main.pixelWidth;
                screenPos.y /= Camera.main.pixelHeight;
                sr.material.SetVector("_FP_Pos", new Vector4(screenPos.x, screenPos.y, 0f, 0f));
            }
            else
            {
                // (10, 10) lies far outside the 0..1 range written when a hero exists.
                sr.material.SetVector("_FP_Pos", new Vector4(10f, 10f, 0f, 0f));
            }

            if (s_player != null)
            {
                Vector3 pos = s_player.position;
                pos.y += 0.5f;
                Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
                screenPos.x /= Camera.main.pixelWidth;
                screenPos.y /= Camera.main.pixelHeight;
                sr.material.SetVector("_SP_Pos", new Vector4(screenPos.x, screenPos.y, 0f, 0f));
            }
            else
            {
                sr.material.SetVector("_SP_Pos", new Vector4(10f, 10f, 0f, 0f));
            }

            if (_3_player != null)
            {
                Vector3 pos = _3_player.position;
                pos.y += 0.5f;
                Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
                screenPos.x /= Camera.main.pixelWidth;
                screenPos.y /= Camera.main.pixelHeight;
                sr.material.SetVector("_3P_Pos", new Vector4(screenPos.x, screenPos.y, 0f, 0f));
            }
            else
            {
                sr.material.SetVector("_3P_Pos", new Vector4(10f, 10f, 0f, 0f));
            }

            if (_4_player != null)
            {
                Vector3 pos = _4_player.position;
                pos.y += 0.5f;
                Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
                screenPos.x /= Camera.main.pixelWidth;
                screenPos.y /= Camera.main.pixelHeight;
                sr.material.SetVector("_4P_Pos", new Vector4(screenPos.x, screenPos.y, 0f, 0f));
            }
            else
            {
                sr.material.SetVector("_4P_Pos", new Vector4(10f, 10f, 0f, 0f));
            }

            if (toOver)
            {
                Color c = sr.color;
                // Fades out from the current alpha at the same rate, so a cover ended during its
                // fade-in disappears sooner.
                c.a -= Time.deltaTime * 1.5f;
                if (c.a <= 0f)
                {
                    c.a = 0f;
                    toOver = false;
                    isOver = true;
                    Destroy(gameObject);
                }
                sr.color = c;
            }
        }

        /// <summary>
        /// Can be called at any point; the fade-out itself runs in Update.
        /// </summary>
        public void ToOver()
        {
            toOver = true;
        }

        /// <summary>
        /// Only the first two hero slots have setters; slots 3 and 4 are set through their fields.
        /// </summary>
        public void SetFp(Transform fp)
        {
            this.f_player = fp;
        }

        public void SetSp(Transform sp)
        {
            this.s_player = sp;
        }
    }
}
