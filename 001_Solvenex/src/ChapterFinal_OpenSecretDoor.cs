/*
 * Opens the final secret room: the exit collider stays off until ItemDrop slides the bookcase
 * aside. MoveBookCaseTimer shakes the camera, moves the bookcase right at 0.8 units per second for
 * about 3.5 seconds, about 2.8 units, with dust effects on both sides, then turns the exit on. The
 * trigger makes each hero who enters speak one line, once per hero.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class ChapterFinal_OpenSecretDoor : MonoBehaviour
    {
        public GameObject bookcase;
        public BoxCollider2D exit_collider;
        BoxCollider2D meet_collider;
        List<Hero> hero_list;
        void Start()
        {
            exit_collider.enabled = false;
            meet_collider = GetComponent<BoxCollider2D>();
            hero_list = new List<Hero>();
        }

        /// <summary>
        /// Also turns off this object's trigger collider, so heroes who enter afterwards don't
        /// speak the line.
        /// </summary>
        void ItemDrop()
        {
            StartCoroutine(MoveBookCaseTimer());
            meet_collider.enabled = false;

        }

        IEnumerator MoveBookCaseTimer()
        {
            CameraCtrl cameraCtrl = Camera.main.GetComponent<CameraCtrl>();
            cameraCtrl.SoftShake();
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            yield return new WaitForSeconds(0.5f);
            float moveTimer = 0, move_speed = 0.8f;

            while (true)
            {
                Vector3 moveBackPos = bookcase.transform.localPosition;
                moveBackPos.x += move_speed * Time.deltaTime;
                bookcase.transform.localPosition = moveBackPos;
                // Two effects are requested each frame, placed 1 unit left and 1 unit right of the
                // bookcase.
                ddSystem.effectsMgr.getEffectByName("movingEffect", this.transform.localPosition, 5).transform.localPosition = new Vector3(moveBackPos.x-1, moveBackPos.y, moveBackPos.z); 
                ddSystem.effectsMgr.getEffectByName("movingEffect", this.transform.localPosition, 5).transform.localPosition = new Vector3(moveBackPos.x+1, moveBackPos.y, moveBackPos.z); 
                
                moveTimer += Time.deltaTime;
                if (moveTimer % 0.1f == 0)
                {
                    cameraCtrl.SoftShake();
                }
                // Past 3.5 seconds the exit is enabled and the slide stops.
                if (moveTimer > 3.5f)
                {
                    exit_collider.enabled = true;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        void OnDestroy()
        {
            // The exit is turned on when this object is destroyed, whether or not the slide has
            // finished.
            exit_collider.enabled = true;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // The hero is read from the shadow's parent, so only colliders tagged hero_shadow
            // whose parent holds a Hero are handled.
            if (other.CompareTag("hero_shadow"))
            {
                Hero h = other.transform.parent.GetComponent<Hero>();
                if (!hero_list.Contains(h))
                {
                    hero_list.Add(h);
                    h.Talking(NpcDialogCtrl.Instance.status_knight_secret_room_dialog[0][GameSettingMgr.singleton.language]);
                }
            }
        }
    }

}
