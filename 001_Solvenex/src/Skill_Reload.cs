/*
 * Empowers the owner hero for a limited number of attacks. The skill subscribes to
 * CharacterDoActionEndSub. Each action end reported for the owner scales the damage on the owner's
 * damage object, sets its critical value and hides one of up to five bullet icons. Each frame the
 * object follows the owner's position and vertical bob. It ends when the count reaches zero, the
 * weapon becomes null or a weapon swap destroys it at once. On initialization it removes other
 * Skill_Reload instances under the same parent, and the master client also starts a 15 s timeout.
 * The observer registration made in InitExtraObj is undone in OnDestroy.
 */
using JoyBravers.Connect;
using DrareRix;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Reload : ExtraObjInNet, Observer
    {
        public int attack_num;

        public float atk_damage_factor;

        public int atk_critical_percent;

        public GameObject bullet_1;

        public GameObject bullet_2;

        public GameObject bullet_3;

        public GameObject bullet_4;

        public GameObject bullet_5;

        private bool isOver;

        private HeroBase hero;

        private Equipment hero_weapon;

        /// <summary>
        /// Empowered attacks remaining. It starts at attack_num, falls by one per matching action
        /// end and selects which bullet icon to hide.
        /// </summary>
        private int attack_timer;

        /// <summary>
        /// Local y of the "noumenon" child as built. The hero's bob is added on top of this each
        /// frame.
        /// </summary>
        private float m_origin_height;

        protected override void Start()
        {
            base.Start();
            m_origin_height = transform.Find("noumenon").localPosition.y;
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client starts the 15 s timeout.
                StartCoroutine(DestroyDelayLong());
            }
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            if (!owner_net)
            {
                // Without an owner there is no subscription and hero stays null, so Update returns
                // at once.
                return;
            }

            CharacterDoActionEndSub.GetInstance().addObserver(this);
            hero = owner_net.GetComponent<HeroBase>();
            hero_weapon = hero.Weapon;
            attack_timer = attack_num;
            Vector3 position = owner_net.transform.position;
            position.y -= 0.01f;
            transform.position = position;
            changeDir(1);
            DeleteOtherReload();
        }
        private void DeleteOtherReload()
        {
            // The search includes this instance, and only the last one found survives. For
            // example, if three are found, the first two are destroyed.
            Skill_Reload[] componentsInChildren = transform.parent.GetComponentsInChildren<Skill_Reload>();
            if (componentsInChildren.Length <= 1)
            {
                return;
            }

            for (int i = 0; i < componentsInChildren.Length - 1; i++)
            {
                // Destroy is deferred to the end of the frame, so unparenting first removes the
                // object from the parent's hierarchy immediately.
                componentsInChildren[i].transform.parent = null;
                Destroy(componentsInChildren[i].gameObject);
            }
        }
        protected override void DestroyObj()
        {
            base.DestroyObj();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing stops CharacterDoActionEndSub from notifying a destroyed object.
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

            // A weapon swap destroys the object right away, before any base update or end sequence
            // runs.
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

            // Distance of the hero's noumenon from its resting body height. For example, y 1.2
            // with BodyHeight 1.0 and origin 0.5 puts this noumenon at 0.7.
            float bobOffset = hero.NoumenonTransform.localPosition.y - hero.BodyHeight;
            Vector3 localPosition = transform.Find("noumenon").localPosition;
            localPosition.y = m_origin_height + bobOffset;
            transform.Find("noumenon").localPosition = localPosition;
            if (!isOver)
            {
                if (hero_weapon == null || hero_weapon != hero.Weapon)
                {
                    isOver = true;
                    destroy_timer = 1f;
                }

                // Once the last empowered attack is used, the skill ends after the shared
                // one-second destroy_timer.
                if (attack_timer <= 0)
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

            if (obEvent.type == ObEventType.CharacterDoActionEnd)
            {
                Transform character = (Transform)obEvent.obj;
                // Events are matched by GameObject name, not by reference.
                if (!(character != null) || !character.name.Equals((owner_net.transform).name))
                {
                    return;
                }

                DamageInfo component = owner_net.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // The current damage value is multiplied; for example, 40 × 1.5 gives 60.
                component.damage = (int)((float)component.damage * atk_damage_factor);
                component.critical = atk_critical_percent;
                // A count of k hides bullet_k, so icons vanish from the highest down. A count
                // above 5 hides nothing but still decrements.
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

                attack_timer--;
            }
        }

        private IEnumerator DestroyDelayLong()
        {
            // Hard upper limit of 15 s, whatever attacks remain.
            yield return new WaitForSeconds(15f);
            transform.parent = null;
            UnityEngine.Object.Destroy(gameObject);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("attack_num", attack_num);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            saveDict.SetAttribute("atk_critical_percent", atk_critical_percent);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("attack_timer", attack_timer);
            saveDict.SetAttribute("m_origin_height", m_origin_height);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("attack_num", out attack_num);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("atk_critical_percent", out atk_critical_percent);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("attack_timer", out attack_timer);
            saveDict.TryGetAttribute("m_origin_height", out m_origin_height);
            // Rebuilds the icons from the saved count: bullet_k is shown when the count is at
            // least k, and bullet_5 only at exactly 5. For example, a count of 3 shows bullets
            // 1–3.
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
