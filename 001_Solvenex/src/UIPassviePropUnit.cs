/*
 * Flashes a passive item's icon when the item triggers. PropsTrigger activates the unit at 0.55
 * alpha, sizes the icon, plays the effect and runs a sine scale pulse. ReTrigger replays the
 * effect, and also the pulse if none is running. When a pulse ends it clears props and starts
 * Hide. After 0.5 s, Hide fades both images each frame until they are invisible and then
 * deactivates the object, stopping early if a new pulse has begun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class UIPassviePropUnit : MonoBehaviour
    {
        /// <summary>
        /// Longest icon side allowed, in UI units; larger sprites are scaled down keeping their
        /// aspect ratio.
        /// </summary>
        private int iconMaxSize = 100;

        private float scaleTime = 0.4f;


        public Image icon_sprite;
        public Image bg_image;
        private UIPropsEffect propsEffect;
        [NonSerialized]
        public Props props;
        private bool isTriggering;

        void Start()
        {

        }

        private void SetItem(Props props)
        {

            if (props != null)
            {
                icon_sprite.sprite = props.icon;
                Rect rect = props.icon.rect;
                // Width is checked first. A 200x50 icon becomes 100x25, an 80x160 icon becomes
                // 50x100, and anything within 100 keeps its native size.
                if (rect.width > iconMaxSize)
                {
                    icon_sprite.rectTransform.sizeDelta = new Vector2(iconMaxSize, (rect.height * iconMaxSize) / rect.width);
                }
                else if (rect.height > iconMaxSize)
                {
                    icon_sprite.rectTransform.sizeDelta = new Vector2((rect.width * iconMaxSize) / rect.height, iconMaxSize);
                }
                else
                {
                    icon_sprite.SetNativeSize();
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

        }
        public bool PropsTrigger(Props props)
        {
            this.props = props;
            // While a pulse is running the call only stores props and returns false; nothing
            // restarts.
            if (!isTriggering)
            {
                gameObject.SetActive(true);
                // Both images restart at 0.55 alpha, which is where Hide's fade begins.
                bg_image.color = new Color(bg_image.color.r, bg_image.color.g, bg_image.color.b, 0.55f);
                icon_sprite.color = new Color(icon_sprite.color.r, icon_sprite.color.g, icon_sprite.color.b, 0.55f);
                SetItem(props);
                if (null == propsEffect)
                {
                    propsEffect = transform.Find("props_actived").GetComponent<UIPropsEffect>();
                }
                propsEffect.Actived();
                StartCoroutine(ScaleEntity(icon_sprite));
                return true;
            }

            return false;
        }

        public void ReTrigger()
        {
            if (null == propsEffect)
            {
                propsEffect = transform.Find("props_actived").GetComponent<UIPropsEffect>();
            }
            propsEffect.Actived();

            // The effect replays even mid-pulse, but a second pulse is not stacked on a running
            // one. Alpha is not reset here.
            if (!isTriggering)
            {
                StartCoroutine(ScaleEntity(icon_sprite));
            }
            return;
        }

        private IEnumerator ScaleEntity(Image image)
        {
            // Set at the start so PropsTrigger, ReTrigger and Hide can tell a pulse is running.
            isTriggering = true;
            float scaleTimer = 0;
            while (true)
            {
                scaleTimer += Time.deltaTime;
                float scale = Mathf.Sin(scaleTimer / scaleTime * Mathf.PI) * 0.3f + 1;
                Vector3 scaleVec = new Vector3(scale, scale, 1);

                image.transform.localScale = scaleVec;
                // 缩放移动时间判定
                if (scaleTimer >= scaleTime)
                {
                    image.transform.localScale = Vector3.one;
                    isTriggering = false;
                    // props is cleared when the pulse ends, so it holds an item only while its
                    // pulse runs.
                    props = null;
                    StartCoroutine(Hide());
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

        }

        private IEnumerator Hide()
        {
            yield return new WaitForSeconds(0.5f);
            while (true)
            {
                // A pulse started during the fade ends this fade, so the new trigger keeps the
                // unit visible.
                if (isTriggering)
                {
                    break;
                }
                // Alpha drops by 0.02 per frame; from 0.55 it reaches zero after about 28 frames.
                bg_image.color = new Color(bg_image.color.r, bg_image.color.g, bg_image.color.b, bg_image.color.a - 0.02f);
                icon_sprite.color = new Color(icon_sprite.color.r, icon_sprite.color.g, icon_sprite.color.b, icon_sprite.color.a - 0.02f);
                if (bg_image.color.a <= 0)
                {
                    gameObject.SetActive(false);
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
