/*
 * Fills one lobby member slot with a player's nickname and avatar, both read from PunGameLobbyCtrl
 * by player index. The avatar is rebuilt from raw pixel data into a new texture and sprite. If no
 * sprite is set at first, a coroutine tries once more after three seconds, and OnDestroy stops
 * that retry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Solvenex
{
    public class LobbyMemberUnit : MonoBehaviour
    {
        public TextMeshProUGUI name_text;
        public Image avatar_image;

        public void Show(int player_index)
        {
            if (name_text == null)
            {
                name_text = transform.Find("name").GetComponent<TextMeshProUGUI>();
            }
            // Activating first matters because StartCoroutine below cannot start on an inactive
            // GameObject.
            gameObject.SetActive(true);
            name_text.text = PunGameLobbyCtrl.GetPlayerInfo_NickName(player_index);
            Sprite sprite = GetAvatarFromString(player_index, 184, 184);

            // A missing avatar leaves whatever sprite the image already had.
            if (sprite != null)
            {
                avatar_image.sprite = sprite;
            }

            StartCoroutine(DelayCheckAvatar(player_index));
        }

        //当创建和进入房间时，如果素材没有加载完成，可能显示不出其他人的头像，所做的这个弥补
        private IEnumerator DelayCheckAvatar(int player_index)
        {
            yield return new WaitForSeconds(3);
            // Retries only while no sprite is set, so an avatar that did load is kept.
            if (avatar_image.sprite == null)
            {
                Sprite sprite = GetAvatarFromString(player_index, 184, 184);

                if (sprite != null)
                {
                    avatar_image.sprite = sprite;
                }
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
        public virtual Sprite GetAvatarFromString(int index, int width, int height)
        {
            byte[] bytes;
            int avatarWidth;
            int avatarHeight;
            if (!PunGameLobbyCtrl.GetPlayerInfo_AvatarData(index, out bytes, out avatarWidth, out avatarHeight))
            {
                return null;
            }
            byte[] pngBytes = bytes;
            // Bytes are loaded as raw RGBA32 pixels into a linear texture without mipmaps, so
            // their length must fit avatarWidth × avatarHeight × 4. The sprite rect then uses the
            // width and height arguments (184 from Show), not the avatar's own size.
            Texture2D avatar = new Texture2D(avatarWidth, avatarHeight, TextureFormat.RGBA32, false, true);
            avatar.LoadRawTextureData(pngBytes);
            avatar.Apply();
            return Sprite.Create(avatar, new Rect(0.0f, 0.0f, (float)width, (float)height), new Vector2((float)width, (float)height));
        }




        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
