/*
 * Gives an equipment item a seasonal hat and haircut when today falls inside a configured
 * month/day window, read from the lunar calendar if that option is on. Start launches a coroutine
 * that first waits out delayCheckFrame frames and the system PhotonView's activation, then checks
 * the date. If a random hat list is set, a roll seeded from the scene's sync seed may replace the
 * hat with the list entry at the zodiac index, so all clients in the scene agree.
 */
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Solvenex
{
    public class EquipmentHelmetShowWithData : MonoBehaviour
    {
        public int delayCheckFrame = 1;
        //LunarCalendar setting
        public int start_month = 12, start_day = 22;
        public int end_month = 12, end_day = 30;


        public Sprite hat_sprite;
        public System.Collections.Generic.List<Sprite> hat_sprite_list_random;
        public Sprite hairCut_sprite;
        public GameObject hat_obj;
        public bool isUseLunarCalendar = false;

        DDSystem ddSystem;

        public void Start()
        {
            GameObject systemObject = GameObject.Find("system");
            if (systemObject != null)
            {
                ddSystem = systemObject.GetComponent<DDSystem>();
            }

            if (hat_sprite_list_random != null && hat_sprite_list_random.Count > 0)
            {
                StartCoroutine(DelayCheck(true));
                return;
            }
            StartCoroutine(DelayCheck(false));
        }

        IEnumerator DelayCheck(bool isRandom)
        {
            // Counts down the field itself, which ends at -1; with the default of 1 the loop body
            // runs once.
            while (delayCheckFrame-- > 0)
            {
                yield return new WaitForEndOfFrame();

                // Skipped if "system" was not found in Start.
                while (ddSystem != null && !ddSystem.photonView.isActived)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }

            {
                int day = System.DateTime.Now.Day;
                int month = System.DateTime.Now.Month;
                int indexAsZodiac = 0;

                if (isUseLunarCalendar)
                {
                    LunarDate lunarCalendar = new LunarDate(System.DateTime.Now);
                    day = lunarCalendar.Day;
                    month = lunarCalendar.Month;
                    indexAsZodiac = lunarCalendar.AnimalIndex;
                }

                bool isInRange = true;
                // A start month later than the end month means the window wraps past year end:
                // with 11 to 2, months 3 to 10 are out. The edge months also check the day, so
                // with the default 12/22 to 12/30, December 25 is in and December 31 is out.
                if (start_month > end_month)
                {
                    if (month > end_month && month < start_month)
                    {
                        isInRange = false;
                    }
                }
                else if (month < start_month || month > end_month)
                {
                    isInRange = false;
                }

                if (month == start_month && day < start_day)
                {
                    isInRange = false;
                }
                if (month == end_month && day > end_day)
                {
                    isInRange = false;
                }

                // show the seasonal hat
                if (isInRange)
                {
                    Equipment e = GetComponent<Equipment>();
                    e.helmet_sprite = hat_sprite;
                    hat_obj.GetComponent<SpriteRenderer>().sprite = hat_sprite;
                    e.haircut_sprite = hairCut_sprite;

                    if (isRandom && ddSystem != null)
                    {
                        UnityEngine.Random.State rand_state = UnityEngine.Random.state;
                        UnityEngine.Random.InitState(ddSystem.GetSyncSeed(SceneManager.GetActiveScene().name));
                        // A roll from 0 to 99 below 50 gives a half chance of the zodiac hat; the
                        // index is 0 when the lunar calendar is off, and the generator state is
                        // restored afterwards.
                        int pieId = 50;
                        if (UnityEngine.Random.Range(0, 100) < pieId)
                        {
                            e.helmet_sprite = hat_sprite_list_random[indexAsZodiac];
                            hat_obj.GetComponent<SpriteRenderer>().sprite = hat_sprite_list_random[indexAsZodiac];
                        }

                        UnityEngine.Random.state = rand_state;
                    }
                }
            }
        }
    }
}
