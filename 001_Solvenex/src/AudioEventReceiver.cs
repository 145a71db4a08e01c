/*
 * Forwards named sound requests to the audio manager on the object called system. Each handler
 * does nothing when this object is more than 30 units from the main camera. The distance uses x
 * and y only, because the positions are compared as Vector2. Each handler also looks the system up
 * again if Start did not find it. The handlers differ only in how they choose the sound name:
 * given directly, picked at random from underscore-separated options, picked by the character's
 * sex, or one of three fixed damage sounds.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AudioEventReceiver : MonoBehaviour
    {
        DDSystem ddSystem;
        void Start()
        {
            GameObject system = GameObject.Find("system");
            if (system != null)
            {
                ddSystem = system.GetComponent<DDSystem>();
            }
        }
        /// <summary>
        /// These private handlers are never called inside the class, so they are reached by name
        /// from outside. Renaming one, or changing its string parameter, breaks that link.
        /// </summary>
        [DoNotRename]
        void playSoundEffect(string category)
        {
            Vector3 pos = this.transform.position;
            if (Vector2.Distance(Camera.main.transform.position, pos) > 30.0f)
            {
                return;
            }
            if (ddSystem == null)
            {
                GameObject system = GameObject.Find("system");
                if (system != null)
                {
                    ddSystem = system.GetComponent<DDSystem>();
                }
            }
            if (ddSystem != null)
            {
                //isCoverSameSound = true
                ddSystem.audioMgr.playSoundEffect(category,false,false,true);
            }
        }
        [DoNotRename]
        void playSoundEffectNoCover(string category)
        {
            Vector3 pos = this.transform.position;
            if (Vector2.Distance(Camera.main.transform.position, pos) > 30.0f)
            {
                return;
            }
            if (ddSystem == null)
            {
                GameObject system = GameObject.Find("system");
                if (system != null)
                {
                    ddSystem = system.GetComponent<DDSystem>();
                }
            }
            if (ddSystem != null)
            {
                //isCoverSameSound = false
                ddSystem.audioMgr.playSoundEffect(category, false, false,false);
            }
        }
        [DoNotRename]
        void playSoundEffect_choice(string category)
        {
            Vector3 pos = this.transform.position;
            if (Vector2.Distance(Camera.main.transform.position, pos) > 30.0f)
            {
                return;
            }
            if (ddSystem == null)
            {
                GameObject system = GameObject.Find("system");
                if (system != null)
                {
                    ddSystem = system.GetComponent<DDSystem>();
                }
            }
            if (ddSystem != null)
            {
                // For example, "hitA_hitB_hitC" plays one of the three with equal chance. A string
                // with no underscore plays itself.
                string[] strs = category.Split('_');
                if (strs.Length > 0)
                {
                    int n = UnityEngine.Random.Range(0, strs.Length);
                    //isCoverSameSound = true
                    ddSystem.audioMgr.playSoundEffect(strs[n], false, false, true);
                }
            }
        }
        [DoNotRename]
        void playSoundEffect_choiceBySex(string category)
        {
            Vector3 pos = this.transform.position;
            if (Vector2.Distance(Camera.main.transform.position, pos) > 30.0f)
            {
                return;
            }
            if (ddSystem == null)
            {
                GameObject system = GameObject.Find("system");
                if (system != null)
                {
                    ddSystem = system.GetComponent<DDSystem>();
                }
            }
            if (ddSystem != null)
            {
                // Expects the form "maleSound_femaleSound". Sex.MALE plays the first part and any
                // other value plays the second. With no HumanAppearance on this object, or with
                // only one part, the first part is played.
                string[] strs = category.Split('_');
                HumanAppearance humanAppearance = GetComponent<HumanAppearance>();
                if (humanAppearance != null && strs.Length > 1)
                {
                    if (humanAppearance.sex == Sex.MALE) {
                        ddSystem.audioMgr.playSoundEffect(strs[0], false, false, true);
                    }
                    else
                    {
                        ddSystem.audioMgr.playSoundEffect(strs[1], false, false, true);
                    }
                }
                else
                {
                    //isCoverSameSound = true
                    ddSystem.audioMgr.playSoundEffect(strs[0], false, false, true);
                }
            }
        }
        /// <summary>
        /// Like the other handlers, this one looks up the system again if Start did not find it.
        /// </summary>
        [DoNotRename]
        void playCharacterBeAttackedSound() {
            Vector3 pos = this.transform.position;
            if (Vector2.Distance(Camera.main.transform.position, pos) > 30.0f)
            {
                return;
            }
            if (ddSystem == null)
            {
                GameObject system = GameObject.Find("system");
                if (system != null)
                {
                    ddSystem = system.GetComponent<DDSystem>();
                }
            }
            if (ddSystem == null)
            {
                return;
            }
            // The values 0, 1 and 2 are equally likely and map to damage sounds 1, 2 and 3.
            int dd = UnityEngine.Random.Range(0, 3);
            if (dd == 0)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.character_damage1.ToString(), false, false, true);
            }
            else if (dd == 1)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.character_damage2.ToString(), false, false, true);
            }
            else
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.character_damage3.ToString(), false, false, true);
            }
        }
    }
}
