/*
 * A reload variant for the angler-fish weapon. It points the owner's Extra_DamageObject at
 * anglerFish_flyingObj. About 0.1 s after initialization it swaps the hero's dash and three attack
 * states to _anglerFishShootClip. Each action end reported for the owner sets a random damage,
 * hides a bullet icon and starts a coroutine, unless the hero is jumping. After 0.1 s that
 * coroutine ends the skill once the count is used up, restoring the clips 0.4 s later. DestroyObj
 * restores the clips at once if the weapon is unchanged. A weapon swap destroys the object, and
 * the master client starts a 20 s timeout. Subscription to CharacterDoActionEndSub is paired
 * between InitExtraObj and OnDestroy.
 */
using JoyBravers.Connect;
using DrareRix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_Reload_AngerFish : ExtraObjInNet, Observer
    {
        public AnimationClip _anglerFishShootClip;

        private HeroAnim heroAnim;

        public int attack_num;

        /// <summary>
        /// Original clips for restoring: [0] for dashAttack and attackA, [1] for attackAA, [2] for
        /// attackAAA. At least three entries are required.
        /// </summary>
        public AnimationClip[] _tmpClip;
        public GameObject anglerFish_flyingObj;

        private Extra_DamageObject extra_DamageObject;

        /// <summary>
        /// Set to true by the first delayed shot coroutine to run and cleared at the end of every
        /// onNotify. If two events fall within 0.1 s, only the first coroutine to fire runs its
        /// body.
        /// </summary>
        private bool is_shot;

        public GameObject bullet_1;

        public GameObject bullet_2;

        public GameObject bullet_3;

        public GameObject bullet_4;

        public GameObject bullet_5;

        private bool isOver;

        private HeroBase hero;

        private Equipment hero_weapon;

        private int attack_timer;

        private float m_origin_height;

        protected override void Start()
        {
            base.Start();
            m_origin_height = transform.Find("noumenon").localPosition.y;
            // owner_net must already be set here, because it is dereferenced without a check.
            extra_DamageObject = owner_net.GetComponent<Extra_DamageObject>();
            extra_DamageObject.extra_damageObject = anglerFish_flyingObj;
            animator = owner_net.GetComponent<Animator>();

            is_shot = false;
            if (PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(DestroyDelayLong());
            }
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            CharacterDoActionEndSub.GetInstance().addObserver(this);
            hero = owner_net.GetComponent<HeroBase>();
            heroAnim = owner_net.GetComponent<HeroAnim>();
            hero_weapon = hero.Weapon;
            attack_timer = attack_num;
            Vector3 position = owner_net.transform.position;
            position.y -= 0.01f;
            transform.position = position;
            changeDir(1);
            // The clip swap happens 0.1 s after initialization, not immediately.
            ReplaceAnim();
            DeleteOtherReload();
        }

        private void DeleteOtherReload()
        {
            // Only Skill_Reload components are gathered, so this instance is not among them. The
            // last Skill_Reload found is kept and the others are destroyed.
            Skill_Reload[] componentsInChildren = transform.parent.GetComponentsInChildren<Skill_Reload>();
            if (componentsInChildren.Length <= 1)
            {
                return;
            }

            for (int i = 0; i < componentsInChildren.Length - 1; i++)
            {
                componentsInChildren[i].transform.parent = null;
                Destroy(componentsInChildren[i].gameObject);
            }
        }
        protected override void DestroyObj()
        {
            base.DestroyObj();
            // The clips are put back at once only when the weapon is unchanged.
            if (hero_weapon == hero.Weapon)
            {
                RestoreAnimImmediately();
            }
            // Forces the ended state so no further notifications are handled.
            attack_timer = 0;
            isOver = true;
            destroy_timer = 1f;

            Debug.LogWarning("AF EndByDestroy");
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterDoActionEndSub.GetInstance().removeObserver(this);
        }
        protected override void Update()
        {
            if (hero == null)
            {
                return;
            }

            if (hero_weapon != hero.Weapon)
            {
                transform.parent = null;
                Destroy(gameObject);
                return;
            }

            base.Update();
            if (!IsInitOver)
            {
                return;
            }

            if (owner_net != null)
            {
                Vector3 position = owner_net.transform.position;
                position.y -= 0.01f;
                transform.position = position;
            }

            float bobOffset = hero.NoumenonTransform.localPosition.y - hero.BodyHeight;
            Vector3 localPosition = transform.Find("noumenon").localPosition;
            localPosition.y = m_origin_height + bobOffset;
            transform.Find("noumenon").localPosition = localPosition;
            // The count does not end this variant here; ShootAnglerFish_Process does that once the
            // count reaches zero.
            if (!isOver)
            {
                if (hero_weapon == null || hero_weapon != hero.Weapon)
                {
                    isOver = true;
                    destroy_timer = 1f;
                }
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            if (isOver)
            {
                return;
            }

            if (owner_net == null)
            {
                return;
            }

            // Action ends during a jump are ignored and use up no charge.
            if (hero != null && hero.GetComponent<Hero>() != null && hero.GetComponent<Hero>().IsJumping)
            {
                return;
            }

            if (obEvent.type == ObEventType.CharacterDoActionEnd)
            {
                if (obEvent.obj == null)
                {
                    return;
                }
                Transform character = (Transform)obEvent.obj;
                if (!(character != null) || !character.name.Equals((owner_net.transform).name))
                {
                    return;
                }

                DamageInfo component = owner_net.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // The damage is replaced, not scaled. The integer Range excludes 150, so values
                // run from 90 to 149.
                component.damage = UnityEngine.Random.Range(90, 150);
                component.GetComponent<BoxCollider2D>().offset.Set(0, -2);

                ShootAnglerFish();

                component.GetComponent<BoxCollider2D>().offset.Set(0, 0);

                // The same highest-first hiding as in the plain reload skill.
                if (attack_timer == 5)
                {
                    if (bullet_5 != null)
                    {
                        bullet_5.SetActive(false);
                    }
                }
                else if (attack_timer == 4)
                {
                    if (bullet_4 != null)
                    {
                        bullet_4.SetActive(false);
                    }
                }
                else if (attack_timer == 3)
                {
                    if (bullet_3 != null)
                    {
                        bullet_3.SetActive(false);
                    }
                }
                else if (attack_timer == 2)
                {
                    if (bullet_2 != null)
                    {
                        bullet_2.SetActive(false);
                    }
                }
                else if (attack_timer == 1 && bullet_1 != null)
                {
                    bullet_1.SetActive(false);
                }

                // This decrement happens before the delayed coroutine's check, so that check sees
                // the new count. For example, attack_num 1 drops to 0 here, and 0.1 s later the
                // skill ends.
                attack_timer--;
                is_shot = false;
            }
        }

        private void ReplaceAnim()
        {
            StartCoroutine(ReplaceAnim_Process());
        }

        /// <summary>
        /// After 0.1 s it forces idle and evaluates the animator at once, then gives all four
        /// attack states the shoot clip.
        /// </summary>
        private IEnumerator ReplaceAnim_Process()
        {
            yield return new WaitForSeconds(0.1f);
            animator.Play("Base Layer.idle", 0, 0f);
            animator.Update(0f);
            heroAnim.ChangeStateClip("dashAttack", _anglerFishShootClip);
            heroAnim.ChangeStateClip("attackA", _anglerFishShootClip);
            heroAnim.ChangeStateClip("attackAA", _anglerFishShootClip);
            heroAnim.ChangeStateClip("attackAAA", _anglerFishShootClip);
        }

        private void RestoreAnim()
        {
            StartCoroutine(RestoreAnim_Process());
        }

        /// <summary>
        /// Same restore as RestoreAnim_Process but without the 0.4 s wait. DestroyObj uses it
        /// because the object is being torn down.
        /// </summary>
        private void RestoreAnimImmediately()
        {
            animator.Play("Base Layer.idle", 0, 0f);
            animator.Update(0f);
            heroAnim.ChangeStateClip("dashAttack", _tmpClip[0]);
            heroAnim.ChangeStateClip("attackA", _tmpClip[0]);
            heroAnim.ChangeStateClip("attackAA", _tmpClip[1]);
            heroAnim.ChangeStateClip("attackAAA", _tmpClip[2]);
        }

        private IEnumerator RestoreAnim_Process()
        {
            yield return new WaitForSeconds(0.4f);
            animator.Play("Base Layer.idle", 0, 0f);
            animator.Update(0f);
            heroAnim.ChangeStateClip("dashAttack", _tmpClip[0]);
            heroAnim.ChangeStateClip("attackA", _tmpClip[0]);
            heroAnim.ChangeStateClip("attackAA", _tmpClip[1]);
            heroAnim.ChangeStateClip("attackAAA", _tmpClip[2]);
        }

        private void ShootAnglerFish()
        {
            StartCoroutine(ShootAnglerFish_Process());
        }

        private IEnumerator ShootAnglerFish_Process()
        {
            yield return new WaitForSeconds(0.1f);

            if (!is_shot)
            {
                Debug.LogError("awally ShootAnglerFish_Process");
                is_shot = true;
                // Only when no empowered attacks remain do the clips get restored and the skill
                // end.
                if (attack_timer <= 0)
                {
                    RestoreAnim();
                    isOver = true;
                    destroy_timer = 1f;
                }
            }
        }

        private IEnumerator DestroyDelayLong()
        {
            // Hard upper limit of 20 s on the master client.
            yield return new WaitForSeconds(20f);
            transform.parent = null;
            UnityEngine.Object.Destroy(gameObject);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("attack_num", attack_num);
            saveDict.SetAttribute("is_shot", is_shot);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("attack_timer", attack_timer);
            saveDict.SetAttribute("m_origin_height", m_origin_height);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("attack_num", out attack_num);
            saveDict.TryGetAttribute("is_shot", out is_shot);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("attack_timer", out attack_timer);
            saveDict.TryGetAttribute("m_origin_height", out m_origin_height);
            // The bullet icons are shown again from the restored count by the same rules as
            // Skill_Reload.
            if (bullet_5 != null)
            {
                bullet_5.SetActive(attack_timer == 5);
            }

            if (bullet_4 != null)
            {
                bullet_4.SetActive(attack_timer >= 4);
            }

            if (bullet_3 != null)
            {
                bullet_3.SetActive(attack_timer >= 3);
            }

            if (bullet_2 != null)
            {
                bullet_2.SetActive(attack_timer >= 2);
            }

            if (bullet_1 != null)
            {
                bullet_1.SetActive(attack_timer >= 1);
            }
        }
    }
}
