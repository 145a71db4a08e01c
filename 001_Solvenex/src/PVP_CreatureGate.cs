/*
 * Holds creatures at a gate, then walks them out of it and hands them back to their AI. A creature
 * whose monster_shadow collider enters the trigger is recorded by its PhotonView ViewID, has its
 * AI stopped, and calls OpenDoor, which opens the Gate and after 3 s starts the creatures' move
 * animation. LateUpdate drops creatures whose PhotonView is gone and registers their sprite
 * renderers, fading them to zero alpha when isNeedChangeAlpha is set. Once the gate has finished
 * opening it moves each creature 1 unit/s along move_dir and releases it when its timer reaches
 * move_time. Two seconds after the list empties the gate closes and OpenDoor works again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;


namespace Solvenex
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class PVP_CreatureGate : MonoBehaviour
    {
        /// <summary>
        /// Both dictionaries are keyed by ViewID. The float starts as the alpha during the fade-in
        /// and then counts elapsed seconds until release.
        /// </summary>
        Dictionary<int, List<SpriteRenderer>> creature_spriteRenderer_list;
        Dictionary<int, float> creature_spriteRenderer_alpha;
        /// <summary>
        /// ViewIDs of creatures currently held or walking out; every loop in LateUpdate runs over
        /// this list.
        /// </summary>
        List<int> creature_list;

        /// <summary>
        /// With fading, the float climbs from 0.3 to 1 at 1/1.5 per second (about 1.05 s), then by
        /// 1 per second to 3 (2 s), about 3.05 s in all; without fading it goes from 0.3 to 3 in
        /// 2.7 s.
        /// </summary>
        public float move_time = 3f;
        const float creature_appear_time = 1.5f;
        const float creature_move_speed = 1f;
        public bool isNeedChangeAlpha;
        /// <summary>
        /// Chance in percent that the gate and spawn point survive Start: Random.Range(0, 100)
        /// gives 0 to 99, so 100 always keeps them, 0 always removes them, and 70 keeps them 70% of
        /// the time.
        /// </summary>
        public int show_percent = 100;
        bool all_creature_gone = true;
        /// <summary>
        /// OpenDoor acts only while this is true; it is set again once the gate closes.
        /// </summary>
        bool isCanOpenDoor = true;
        public DIR move_dir;
        public Gate gate;
        public Transform posTransform;
        float start_alpha = 0.3f;

        /// <summary>
        /// Seconds since the list emptied after an opening; the gate closes when this reaches 2.
        /// </summary>
        float closeDoorTimer;
        bool isHadOpenDoor;
        /// <summary>
        /// True during the 3 s opening wait; LateUpdate neither moves nor times creatures then.
        /// </summary>
        bool isGateOpening;

        // Use this for initialization
        void Start()
        {
            creature_spriteRenderer_list = new Dictionary<int, List<SpriteRenderer>>();
            creature_spriteRenderer_alpha = new Dictionary<int, float>();
            creature_list = new List<int>();

            int ram = Random.Range(0, 100);
            if (ram >= show_percent)
            {
                if (null != gate)
                {
                    Destroy(gate.gameObject);
                }
                if (null != posTransform)
                {
                    Destroy(posTransform.gameObject);
                }
            }
        }

        public void OpenDoor()
        {
            if (isCanOpenDoor)
            {
                isCanOpenDoor = false;
                StartCoroutine(OpenDoorTimer());
            }
        }

        /// <summary>
        /// Without a gate the wait is skipped, and creatures start moving on the next LateUpdate.
        /// </summary>
        IEnumerator OpenDoorTimer()
        {
            if (gate != null)
            {
                gate.OpenGate();
                isGateOpening = true;
                yield return new WaitForSeconds(3f);
                isGateOpening = false;
            }

            // Marking the door as opened is what lets an empty list start the close countdown.
            closeDoorTimer = 0f;           
            all_creature_gone = false;
            isHadOpenDoor = true;
            for (int i = 0; i < creature_list.Count; i++)
            {
                PhotonView target = PhotonView.Find(creature_list[i]);
                if (target != null)
                {
                    target.GetComponent<Animator>().CrossFade("move", 0.1f);
                }
            }
        }

        void LateUpdate()
        {
            // Runs backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = creature_list.Count - 1; i >= 0; i--)
            {
                int netId = creature_list[i];
                if (PhotonView.Find(netId) == null)
                {
                    creature_spriteRenderer_list.Remove(netId);
                    creature_spriteRenderer_alpha.Remove(netId);
                    creature_list.RemoveAt(i);
                }
            }

            for (int i = 0; i < creature_list.Count; i++)
            {
                int netId = creature_list[i];
                PhotonView target = PhotonView.Find(netId);
                // First registration sets the float to start_alpha and, with fading on, hides
                // every sprite under the creature and collects it.
                if (target != null && !creature_spriteRenderer_list.ContainsKey(netId))
                {
                    List<SpriteRenderer> value = new List<SpriteRenderer>();
                    creature_spriteRenderer_list.Add(netId, value);
                    creature_spriteRenderer_alpha.Add(netId, start_alpha);
                    if (isNeedChangeAlpha)
                    {
                        getSpriteRendererAndSetAlpha0(netId, target.transform);
                    }
                }
            }

            // Only one creature is released per frame. If several finish together, the last in
            // list order goes first and the rest follow on later frames. ViewIDs are positive, so
            // -1 means none.
            int removeNetId = -1;
            for (int i = 0; i < creature_list.Count; i++)
            {
                int netId = creature_list[i];
                PhotonView target = PhotonView.Find(netId);
                if (target != null && !isGateOpening)
                {
                    //如果没有成生物的精灵列表，cat的需要创建一个，因为cat的prefab不同于他创建出来的
                    if (!creature_spriteRenderer_list.ContainsKey(netId))
                    {
                        List<SpriteRenderer> value = new List<SpriteRenderer>();
                        creature_spriteRenderer_list.Add(netId, value);
                        creature_spriteRenderer_alpha.Add(netId, start_alpha);
                        if (isNeedChangeAlpha)
                        {
                            getSpriteRendererAndSetAlpha0(netId, target.transform);
                        }
                    }

                    Animator animator = target.GetComponent<Animator>();
                    AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                    // Restarts the move animation if something else switched the state, but never
                    // mid-transition.
                    if (!animator.IsInTransition(0) && info.fullPathHash != Animator.StringToHash("Base Layer.move"))
                    {
                        animator.CrossFade("move", 0.1f);
                    }
                    Vector3 pos = target.transform.position;
                    if (move_dir == DIR.DOWN)
                    {
                        pos.y -= creature_move_speed * Time.deltaTime;
                    }
                    else if (move_dir == DIR.LEFT)
                    {
                        pos.x -= creature_move_speed * Time.deltaTime;
                    }
                    else if (move_dir == DIR.RIGHT)
                    {
                        pos.x += creature_move_speed * Time.deltaTime;
                    }
                    else if (move_dir == DIR.UP)
                    {
                        pos.y += creature_move_speed * Time.deltaTime;
                    }
                    target.transform.position = pos;

                    if (setSpriteRendererAlpha(netId))
                    {
                        removeNetId = netId;
                    }
                }
            }

            // Release: back to idle, AI resumed, enabled and set to discovered, and the body
            // collision detector on the noumenon child enabled again.
            if (removeNetId > 0)
            {
                creature_spriteRenderer_list[removeNetId].Clear();
                creature_spriteRenderer_list.Remove(removeNetId);
                creature_spriteRenderer_alpha.Remove(removeNetId);
                creature_list.Remove(removeNetId);

                PhotonView photonView = PhotonView.Find(removeNetId);
                photonView.GetComponent<Animator>().CrossFade("idle", 0.1f);
                if (photonView.GetComponent<MonsterAI>())
                {
                    photonView.GetComponent<MonsterAI>().resumeAI();
                }
                photonView.transform.Find("noumenon").GetComponent<BodyCollideDetector>().enabled = true;

                if (photonView.GetComponent<MonsterAI>() != null)
                {
                    photonView.GetComponent<MonsterAI>().enabled = true;
                    photonView.GetComponent<MonsterAI>().IsDiscover = true;
                }
            }

            if (creature_list.Count <=0)
            {
                all_creature_gone = true;
            }

            if (all_creature_gone && isHadOpenDoor)
            {
                closeDoorTimer += Time.deltaTime;
                // Example: the last creature leaves, and after 2 s of LateUpdate frames the gate
                // closes and isCanOpenDoor allows a new opening.
                if (closeDoorTimer >= 2f)
                {
                    if (null != gate)
                    {
                        gate.CloseGate();
                    }
                    isHadOpenDoor = false;
                    isCanOpenDoor = true;
                    all_creature_gone = false;
                }
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            // A creature already in the list only calls OpenDoor again, which does nothing while a
            // door cycle is running.
            if (collision.gameObject.CompareTag("monster_shadow"))
            {
                Creature c = collision.attachedRigidbody.GetComponent<Creature>();
                if (c != null)
                {
                    PhotonView pv = c.GetComponent<PhotonView>();
                    if (pv != null)
                    {
                        if (!creature_list.Contains(pv.ViewID))
                        {
                            if (pv.GetComponent<MonsterAI>())
                            {
                                pv.GetComponent<MonsterAI>().stopAI(int.MaxValue);
                            }
                            creature_list.Add(pv.ViewID);
                            // Creatures walking left are turned to face left; other directions
                            // keep their facing.
                            if (move_dir == DIR.LEFT)
                            {
                                c.changeDir(-1);
                            }
                        }
                        OpenDoor();
                    }
                }
            }
        }

        /// <summary>
        /// Recursive walk from transform. A node whose name contains effect, Effect or dialog is
        /// skipped together with all its children; found sprites are hidden and recorded for the
        /// fade, and playing particle systems are stopped.
        /// </summary>
        void getSpriteRendererAndSetAlpha0(int netId, Transform transform)
        {
            if (transform.name.Contains("effect") || transform.name.Contains("Effect") || transform.name.Contains("dialog"))
            {
                return;
            }
            SpriteRenderer sp = transform.GetComponent<SpriteRenderer>();
            if (null != sp)
            {
                Color c = sp.color;
                c.a = 0f;
                sp.color = c;
                creature_spriteRenderer_list[netId].Add(sp);
            }

            ParticleSystem ps = transform.GetComponent<ParticleSystem>();
            if (ps != null && ps.isPlaying)
            {
                ps.Stop();
            }

            if (transform.childCount == 0)
            {
                return;
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                getSpriteRendererAndSetAlpha0(netId, transform.GetChild(i));
            }
        }

        /// <summary>
        /// Restarts every ParticleSystem under t; a null t, as from a missing hand or arm path,
        /// does nothing.
        /// </summary>
        void ResetParticleSystem(Transform t)
        {
            if (t == null)
            {
                return;
            }

			ParticleSystem ps = t.GetComponent<ParticleSystem>();
			if (ps != null)
			{
				ps.Play();
			}

			if (t.childCount == 0)
			{
				return;
			}

			for (int i = 0; i < t.childCount; ++i)
			{
				ResetParticleSystem(t.GetChild(i));
			}
		}

        /// <summary>
        /// Advances the creature's float by one frame and reports whether it has reached move_time.
        /// During the fade each step writes the new alpha to every recorded sprite and returns
        /// false. On the frame alpha hits exactly 1 it restarts particles under Lhand (else Larm)
        /// and Rhand (else Rarm), which the hide step had stopped.
        /// </summary>
        bool setSpriteRendererAlpha(int netId)
        {
            List<SpriteRenderer> sp_list = creature_spriteRenderer_list[netId];
            float currentAlpha = creature_spriteRenderer_alpha[netId];
            if (isNeedChangeAlpha)
            {
                if (currentAlpha < 1f)
                {
                    currentAlpha += Time.deltaTime / creature_appear_time;
                    if (currentAlpha > 1f)
                    {
                        currentAlpha = 1f;
                    }
                    creature_spriteRenderer_alpha[netId] = currentAlpha;

                    for (int j = 0; j < sp_list.Count; j++)
                    {
                        SpriteRenderer sprite = sp_list[j];
                        Color resultAlpha = sprite.color;
                        resultAlpha.a = currentAlpha;
                        sprite.color = resultAlpha;
                    }
                    if (currentAlpha == 1f)
                    {
                        PhotonView pv = PhotonView.Find(netId);
                        if (null != pv.transform.Find("noumenon/body/Lhand"))
                        {
                            ResetParticleSystem(pv.transform.Find("noumenon/body/Lhand"));
                        }
                        else
                        {
                            ResetParticleSystem(pv.transform.Find("noumenon/body/Larm"));
                        }

                        if (null != pv.transform.Find("noumenon/body/Rhand"))
                        {
                            ResetParticleSystem(pv.transform.Find("noumenon/body/Rhand"));
                        }
                        else
                        {
                            ResetParticleSystem(pv.transform.Find("noumenon/body/Rarm"));
                        }
                    }
                }
                else
                {
                    currentAlpha += Time.deltaTime;
                    creature_spriteRenderer_alpha[netId] = currentAlpha;
                    if (currentAlpha >= move_time)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            else
            {
                currentAlpha += Time.deltaTime;
                creature_spriteRenderer_alpha[netId] = currentAlpha;
                if (currentAlpha >= move_time)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
