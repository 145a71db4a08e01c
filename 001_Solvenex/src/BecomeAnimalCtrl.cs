/*
 * Stands in for a creature with an animal form. setup hides the creature's body child and records
 * its sprite renderers. Each frame the animal then follows the creature's position and facing, and
 * on the owning side it mirrors the creature's hit, knock-down and death states and counts toward
 * duration. LateUpdate keeps every recorded sprite disabled while the form lasts. recoverCreature
 * re-enables the sprites that were visible at setup and the body, and OnDestroy calls it if the
 * form never ended. setup must be called before Update or LateUpdate act, and the component
 * registers with LudeoManager while enabled so its timers are saved and restored.
 */
using System;
using UnityEngine;
using ND;
using OPS.Obfuscator.Attribute;
using DrareRix;
using System.Collections.Generic;

namespace Solvenex
{
    public class BecomeAnimalCtrl : MonoBehaviour, IStateSaveable
    {

        /// <summary>
        /// Seconds the animal form lasts, compared against animal_timer in Update; setup halves it
        /// for heroes, and it is saved already halved.
        /// </summary>
        public float duration;
        private float animal_timer;

        /// <summary>
        /// Average seconds between shouts. Each wait is drawn from 0.8 to 1.2 times it, so 5 gives
        /// 4 to 6 seconds, and zero or less turns shouting off.
        /// </summary>
        public float shout_intercal;
        private float shout_timer;

        public float animal_move_speed;
        [NonSerialized]
        public Creature origin_creature;
        DDSystem ddSystem;
        Entity animal_ent;

        Transform body;

        Animator origin_animator;
        Animator animal_animator;

        /// <summary>
        /// sr_list keeps only the creature's renderers that were enabled at setup, while
        /// sr_all_list keeps every one, so hiding covers all of them but recovery brings back only
        /// those that were visible before.
        /// </summary>
        List<SpriteRenderer> sr_list;
        List<SpriteRenderer> sr_all_list;
        bool isAnimalStart;
        bool isAnimalOver;
    
        /// <summary>
        /// Position at the end of the previous owner update, used to tell moving from standing
        /// still.
        /// </summary>
        Vector3 lastFrame_pos;


        private void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        private void Start()
        {
            animal_animator = GetComponent<Animator>();

            animal_ent = GetComponent<Entity>();

            
            // Needs a scene object named "system" carrying DDSystem; the animal is then parented
            // under the current stage's other_layer.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
        }

        public void setup(Creature c)
        {
            origin_creature = c;
            origin_animator = c.GetComponent<Animator>();
            sr_list = new List<SpriteRenderer>();
            sr_all_list = new List<SpriteRenderer>();


            // The creature's "body" child under NoumenonTransform is hidden for the whole
            // transformation and shown again in recoverCreature; a creature without one is still
            // handled.
            body = c.NoumenonTransform.Find("body");
            if (body != null)
            {
                body.gameObject.SetActive(false);
            }

            setup_sr_list(c.transform);

            // Setting isAnimalStart here is what lets Update and LateUpdate act.
            isAnimalStart = true;
            transform.position = origin_creature.transform.position;


            // Heroes stay transformed half as long, so a duration of 8 becomes 4.
            if (c is HeroBase)
            {
                duration *= 0.5f;
            }

        }

        void Update()
        {
            // If the creature is destroyed mid-transformation, the end is marked once and
            // "DestorySelf" is broadcast to this object and its children; the null check below
            // then stops every following frame.
            if (isAnimalStart && !isAnimalOver && origin_creature == null)
            {
                isAnimalOver = true;       
                BroadcastMessage("DestorySelf");
                return;
            }
            if (origin_creature == null)
            {
                return;
                
            }

            if (isAnimalOver )
            {
                return;
            }

            // Follows the creature 0.05 below its position and copies its facing each frame, also
            // on non-owners.
            if (isAnimalStart && origin_creature != null)
            {
                var p = origin_creature.transform.position;
                p.y -= 0.05f;
                transform.position = p;

                animal_ent.changeDir(origin_creature.getDir());
            }

            // Only the owning side drives animation states and the timer.
            if (!isAnimalOver && isAnimalStart && animal_ent.IsOwner)
                {

                    var origin_info = origin_animator.GetCurrentAnimatorStateInfo(0);
                    var animal_info = animal_animator.GetCurrentAnimatorStateInfo(0);


                    // Because the position is copied from the creature, a change since the last
                    // frame means the creature moved. Idle then switches to move, and move
                    // switches back to idle once it stops.
                    if (lastFrame_pos != transform.position)
                    {
                        if (animal_info.fullPathHash == Animator.StringToHash("Base Layer.idle"))
                        {
                            animal_animator.Play("move");
                        }
                    }
                    else if (animal_info.fullPathHash == Animator.StringToHash("Base Layer.move"))
                    {
                        animal_animator.Play("idle");
                    }
                    shout_timer -= Time.deltaTime;
                    // Shouts start only from idle, so a shout never cuts into movement or hit
                    // states.
                    if (shout_timer < 0 && animal_info.fullPathHash == Animator.StringToHash("Base Layer.idle") && shout_intercal > 0)
                    {
                        shout_timer = UnityEngine.Random.Range(shout_intercal * 0.8f, shout_intercal * 1.2f);
                        animal_animator.Play("shout");
                    }


                    // Creature death is mirrored unless the animal is already dying or knocked
                    // down.
                    if (origin_info.fullPathHash == Animator.StringToHash("Base Layer.die"))
                    {
                        if (animal_info.fullPathHash != Animator.StringToHash("Base Layer.die")
                            && animal_info.fullPathHash != Animator.StringToHash("Base Layer.beKnockedDown")
                            
                            )
                        {
                            animal_animator.Play("die");
                        }

                    }
                    else if (origin_info.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA") ||
                    origin_info.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB"))
                    {
                    // Both creature hit states, beAttackedA and beAttackedB, map to the single
                    // beAttacked state, played only if not already in it.
                    if (animal_info.fullPathHash != Animator.StringToHash("Base Layer.beAttacked"))
                    {
                        animal_animator.Play("beAttacked");
                    }
                }

                if (animal_info.fullPathHash != Animator.StringToHash("Base Layer.die") && origin_creature.IsFellDown
                    && animal_info.fullPathHash != Animator.StringToHash("Base Layer.beKnockedDown"))
                {
                    animal_animator.Play("beKnockedDown");
                }

                // A dead creature forces the timer to duration, so the end check below fires in
                // this same frame unless a die or knock-down state blocks it.
                if (origin_creature != null && !origin_creature.IsAlive)
                    {
                        animal_timer = duration;
                    }

                    animal_timer += Time.deltaTime;


                // Expiry waits while the animal is in die or beKnockedDown. Once it fires, die is
                // played and isAnimalOver stops all further Update work.
                if (animal_timer >= duration &&
                        animal_info.fullPathHash != Animator.StringToHash("Base Layer.die") && 
                    animal_info.fullPathHash != Animator.StringToHash("Base Layer.beKnockedDown"))
                {
                        isAnimalOver = true;
                        animal_animator.Play("die");
                    }


                // When the creature gets up while the animal is still knocked down, the animal
                // plays die instead of standing.
                if (!origin_creature.IsFellDown && animal_info.fullPathHash == Animator.StringToHash("Base Layer.beKnockedDown"))
                {
                    animal_animator.Play("die");
                }

                lastFrame_pos = transform.position;
            }
        }

        private void LateUpdate()
        {
            if (!isAnimalOver && isAnimalStart)
            {
                // Runs after Update in every frame of the transformation, so the creature's
                // sprites stay hidden even if something enabled them during the frame.
                for (int i = 0; i < sr_all_list.Count; i++)
                {
                    SpriteRenderer sr = sr_all_list[i];
                    if (sr != null)
                    {
                        sr.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the hierarchy depth first, starting with t itself.
        /// </summary>
        void setup_sr_list(Transform t)
        {
            SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                
                sr_all_list.Add(sr);
                if (sr.enabled)
                {
                    sr_list.Add(sr);
                }
            }

            


            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                setup_sr_list(child);
            }
        }

        /// <summary>
        /// Ends the transformation on the next owner Update, subject to the same die and knock-down
        /// wait.
        /// </summary>
        public void SetAnimalOver()
        {
            animal_timer = duration;
            
        }


        /// <summary>
        /// Setting isAnimalOver first keeps OnDestroy from running this twice. The visible sprites
        /// and the body are then restored, and "AnimalOver" is broadcast to this object and its
        /// children.
        /// </summary>
        [DoNotRename]
        void recoverCreature()
        {
            
            isAnimalOver = true;
            if (sr_list != null)
            {
                for (int i = 0; i < sr_list.Count; i++)
                {
                    SpriteRenderer sr = sr_list[i];
                    if (sr != null)
                    {
                        sr.enabled = true;
                    }
                }
            }
            if (body != null)
            {
                body.gameObject.SetActive(true);
            }

            BroadcastMessage("AnimalOver");
        }

        /// <summary>
        /// Destroying the animal before it ended still gives the creature back its sprites and
        /// body.
        /// </summary>
        void OnDestroy()
        {
            if(!isAnimalOver)
            {
                recoverCreature();
            }
        }

        /// <summary>
        /// Only duration and the two timers are saved alongside path and key; the flags and
        /// creature links are not.
        /// </summary>
        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("animal_timer", animal_timer);
            saveDict.SetAttribute("shout_timer", shout_timer);
            saveDict.SetAttribute("path", GetRootObject().GetGameObjectPath(true, false).ParseToLudeoNull());
            saveDict.SetAttribute("key", GetKey().ParseToLudeoNull());
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {


        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("animal_timer", out animal_timer);
            saveDict.TryGetAttribute("shout_timer", out shout_timer);

        }

        public GameObject GetRootObject()
        {
            return gameObject;
        }

        /// <summary>
        /// Path and key both come from GetGameObjectPath on this object and differ only in the
        /// second flag.
        /// </summary>
        public string GetKey()
        {
            return gameObject.GetGameObjectPath(true, true);
        }
    }
}
