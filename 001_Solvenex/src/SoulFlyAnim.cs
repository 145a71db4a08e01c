/*
 * Plays a two-part cutscene where this object flies to one hero, carries it off screen, and later
 * brings it back. Start runs the first coroutine on its own: it waits 0.5 s, picks the hero at
 * hero_index from the DDSystem on the "system" object, flies to it, grabs it and carries it right,
 * then calls deathSpiritAi.FlyToBossAnim_1_End. The second part runs only when
 * StartFlyToBossAnim_2 is called. It arcs in from near (18, -7), puts the hero back on the stage,
 * starts a camera pan, then flips and flies away before calling FlyToBossAnim_2_End.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class SoulFlyAnim : MonoBehaviour
    {
        /// <summary>
        /// Index into DDSystem.heros. Both coroutines read it again, so they act on the same hero
        /// only if it stays unchanged between them.
        /// </summary>
        public int hero_index = 0;
        private Animator animator;
        /// <summary>
        /// Called once at the end of each part, so it must be assigned before either coroutine
        /// reaches its end.
        /// </summary>
        public AI_Boss_DeathSpirit deathSpiritAi;

        private void Start()
        {
            animator = GetComponent<Animator>();
            
            StartCoroutine(FlyToBossAnim_1());
        }

        /// <summary>
        /// Both carry loops in part one add to this field, so speed keeps growing: from 5 it
        /// reaches 7 after 2 s of the first loop, and the second loop adds 0.5 per second on top.
        /// </summary>
        private float fly_speed = 5f;
        private IEnumerator FlyToBossAnim_1()
        {
            yield return new WaitForSeconds(0.5f);
            // Looks the object up by name at run time. If no "system" object exists, GetComponent
            // throws here.
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            Hero target = ddSystem.heros[hero_index];
            
            // fly to hero
            Vector3 tar_pos = target.transform.position - new Vector3(0.2f, 0f, 0f);
            // The goal point is 0.2 units left of where the hero stood when this flight began.
            animator.CrossFade("move", 0.1f);
            while (true)
            {
                Vector3 dir = tar_pos - transform.position;
                Vector3 pos = transform.localPosition;
                // Doubling the vertical gap before normalizing makes height line up sooner.
                // Dropping z keeps the motion flat, and the speed is always 5 units per second.
                dir.y *= 2f;
                dir.z = 0f;
                dir = dir.normalized * 5f;
                dir *= Time.deltaTime;
                pos += dir;
                transform.localPosition = pos;
                float dis = MyMath.Distance(tar_pos, transform.position);
                // This loop has no time limit and ends only within 2 units of the goal point.
                if (dis < 2f)
                {
                    Debug.LogWarning("Arrive");
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            // hold hero
            animator.CrossFade("attack2", 0.1f);
            // Hides the hero's astonished dialog box by playing its disappear clip from time 0.
            target.tip.transform.Find("dialogBox_astonish").gameObject.GetComponent<Animator>().Play("dialogBox_disappear", 0, 0f);

            Transform noumenon = transform.Find("noumenon");
            Transform shadow = transform.Find("shadow");
            Transform shadow_hero = shadow.Find("shadow_hero");

            float fly_height = noumenon.localPosition.y;
            Vector3 shadow_scale = shadow.localScale;
            float timer = 0f;
            float time = 3.5f;
            // The carry lasts at most 3.5 s.
            while (timer < time)
            {
                timer += Time.deltaTime;

                float dis = MyMath.Distance(target.transform.position, transform.position);
                // The grab fires once the hero is within 0.4 units or behind on x. After the
                // CrossFade, the state becomes move, so the hash check stops the grab from running
                // a second time.
                if (dis < 0.4f || target.transform.position.x < transform.position.x)
                {
                    if (!animator.IsInTransition(0))
                    {
                        int attack_hash = Animator.StringToHash("Base Layer.move");
                        if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash != attack_hash)
                        {
                            animator.CrossFade("move", 0.1f);
                            Transform parent = transform.Find("noumenon/body/RArm/Rhand");
                            // Parenting to the hand bone makes the hero follow the arm. The hero's
                            // own shadow is hidden and a copy under this object's shadow is shown
                            // instead.
                            target.transform.parent = parent;
                            target.transform.localPosition = new Vector3(0.7f, -1.1f, 1f);
                            target.ShadowTransform.gameObject.SetActive(false);
                            shadow_hero.gameObject.SetActive(true);

                            // Keeps the hero's shadow at this object's ground height.
                            Vector3 pos = target.ShadowTransform.position;
                            pos.y = shadow.position.y;
                            target.ShadowTransform.position = pos;
                        }
                    }
                }

                // Resetting this each frame stops the hand's rotation from tilting the hero.
                target.transform.localRotation = Quaternion.identity;

                fly_speed += 1f * Time.deltaTime;
                Vector3 pos_0 = transform.localPosition;
                pos_0.x += fly_speed * Time.deltaTime;
                transform.localPosition = pos_0;
                // After 0.5 s the body rises at a quarter of the forward speed.
                if (timer > 0.5f)
                {
                    Vector3 pos_1 = noumenon.localPosition;
                    pos_1.y += fly_speed / 4f * Time.deltaTime;
                    noumenon.localPosition = pos_1;
                }
                // The shadow shrinks by up to 10%. At timer = time, sin(pi/2) = 1 gives 0.9 of the
                // size, and at half time it is about 0.93.
                shadow.localScale = (1f - Mathf.Sin(Mathf.PI / 2 * timer / time) * 0.1f) * shadow_scale;

                // Leaves the loop early once local x passes -24.
                if (pos_0.x > -24f){
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            // Takes the current height and shadow scale so the second loop carries on smoothly
            // from the first.
            fly_height = noumenon.localPosition.y;
            shadow_scale = shadow.localScale;
            timer = 0f;
            time = 3.2f;
            while (timer < time)
            {
                timer += Time.deltaTime;

                fly_speed += Time.deltaTime * 0.5f;
                Vector3 pos_0 = transform.localPosition;
                pos_0.x += fly_speed * Time.deltaTime;
                transform.localPosition = pos_0;

                Vector3 pos_1 = noumenon.localPosition;
                // Height eases up by fly_speed/4 above the start. For example, with fly_speed at 8
                // it is 2 units higher at timer = 3.2.
                pos_1.y = Mathf.Sin(Mathf.PI / 2 * timer / time) * fly_speed / 4f + fly_height;
                noumenon.localPosition = pos_1;

                shadow.localScale = (1f - Mathf.Sin(Mathf.PI / 2 * timer / time) * 0.1f) * shadow_scale;

                if (pos_0.x > -24f)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            // The hero stays parented to the hand until part two releases it.
            deathSpiritAi.FlyToBossAnim_1_End();
        }

        public void StartFlyToBossAnim_2()
        {
            StartCoroutine(FlyToBossAnim_2());
        }

        private IEnumerator FlyToBossAnim_2()
        {
            yield return new WaitForEndOfFrame();
            Transform noumenon = transform.Find("noumenon");
            Transform shadow = transform.Find("shadow");
            // The start point is shifted at random by up to ±1 in x and ±0.3 in y.
            Vector3 start_position = new Vector3(18f, -7f, 0f);
            start_position.x += UnityEngine.Random.Range(-1f, 1f);
            start_position.y += UnityEngine.Random.Range(-0.3f, 0.3f);
            transform.localPosition = start_position;
            noumenon.transform.localPosition = new Vector3(0f, 2.1f, 0f);
            shadow.localScale = new Vector3(0.56f, 1.04f, 0f);
            shadow.gameObject.SetActive(false);

            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            Hero target = ddSystem.heros[hero_index];

            float fly_height = noumenon.localPosition.y;
            Vector3 shadow_scale = shadow.localScale;
            float timer = 0f;
            float time = 2.2f;
            // The arc is measured from the root's y, not the body's.
            fly_height = transform.localPosition.y;
            shadow_scale = shadow.localScale;
            float fly_spd_x = 6f;
            while (timer < time)
            {
                Vector3 position = transform.localPosition;
                // Horizontal speed falls from 6 by 0.5 per second.
                fly_spd_x -= Time.deltaTime * 0.5f;
                position.x += fly_spd_x * Time.deltaTime;
                if (transform.localPosition.x < 28f)
                {
                    // The arc peaks at x = 26: with start y -7, sin(pi/2) = 1 gives y = 1. Past x
                    // = 28, y is no longer changed.
                    position.y = fly_height + Mathf.Sin(Mathf.PI / 2 * (transform.localPosition.x - 18f) / 8f) * 8f;
                }
                transform.localPosition = position;
                timer += Time.deltaTime;

                // The shadow shows and starts shrinking only once x passes 25.5.
                if (position.x > 25.5f)
                {
                    shadow.gameObject.SetActive(true);
                    shadow.localScale = (1f - Mathf.Sin(Mathf.PI / 2 * timer / time) * 0.1f) * shadow_scale;
                }
                yield return new WaitForEndOfFrame();
            }

            // The camera pan runs alongside and is not waited on.
            StartCoroutine(MoveCamToCenterProcess());

            yield return new WaitForEndOfFrame();

            // Release: the hero's root goes to this object's height, its body keeps its old world
            // position plus 0.31 in x, and the jump brings it to the ground.
            target.ResetSyncPosTimer = target.ResetSyncPosUsingLerpTimer = 0f;
            target.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
            target.transform.localRotation = Quaternion.Euler(new Vector3(0, 0f, 0));
            Vector3 pos = target.transform.position;
            target.transform.position = new Vector3(pos.x, transform.position.y, transform.position.z);
            target.NoumenonTransform.position = pos + new Vector3(0.31f, 0, 0);
            target.SetJumpToGround(1.8f, 1f);
            target.ShadowTransform.gameObject.SetActive(true);
            target.ShadowTransform.localPosition = Vector3.zero;

            shadow.Find("shadow_hero").gameObject.SetActive(false);

            yield return new WaitForSeconds(0.2f);

            // Negating the x scale mirrors the object so it faces the other way for the flight
            // back left.
            Vector3 scale = transform.localScale;
            scale.x *= -1;
            transform.localScale = scale;

            time = 3f;
            timer = 0f;
            float fly_away_spd = 3f;
            while (timer < time)
            {
                timer += Time.deltaTime;

                // Speeds up by 4 per second while climbing at half the horizontal speed.
                fly_away_spd += Time.deltaTime * 4f;
                Vector3 pos_0 = transform.localPosition;
                pos_0.x -= fly_away_spd * Time.deltaTime;
                pos_0.y += (fly_away_spd / 2f) * Time.deltaTime;
                transform.localPosition = pos_0;

                // The shadow hides once x drops below 28. The flight ends below 20 or after 3 s.
                if (pos_0.x < 28f)
                {
                    shadow.gameObject.SetActive(false);
                }

                if (pos_0.x < 20f)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            deathSpiritAi.FlyToBossAnim_2_End();
        }

        private IEnumerator MoveCamToCenterProcess()
        {
            // Camera follow is stopped here and not turned back on in this coroutine.
            Camera.main.GetComponent<CameraCtrl>().StopCamFollow();
            float cam_spd = 5f;
            float timer = 0f;
            while (true)
            {
                Vector3 cam_pos = Camera.main.transform.position;
                // Only x and y steer the camera, since z is dropped from the direction.
                Vector3 target_pos = new Vector3(34.2f, 1.8f, -10f);
                Vector3 dir = target_pos - cam_pos;
                dir.z = 0f;
                dir = dir.normalized;
                cam_pos += dir * cam_spd * Time.deltaTime;
                Camera.main.transform.position = cam_pos;
                // Speed falls by 1 per second from 5 and stops decreasing once it is no longer
                // above 1.
                if (cam_spd > 1f)
                {
                    cam_spd -= Time.deltaTime;
                }
                timer += Time.deltaTime;
                // The pan gives up after 10 s even if the camera never gets close enough.
                if (timer > 10f)
                {
                    break;
                }

                if (MyMath.DistanceYHalf(target_pos, Camera.main.transform.position) < 0.05f)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
