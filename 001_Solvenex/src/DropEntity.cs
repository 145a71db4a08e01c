/*
 * Animates a dropped item's toss across the stage, and saves and restores that motion for state
 * snapshots. The owner calls Drop, which picks or takes a speed and sends RpcDropWithSpeed to
 * every client. Each client then reparents and places the object and sets IsDropping. Until the
 * timer reaches move_time, Update lifts the noumenon child along a sine arc while moving the root
 * by move_speed, zeroing directions the item's move handler blocks. At the end it restores the
 * child's height and disables the collision detector.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using DrareRix;
using ND;

using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace Solvenex
{
    public class DropEntity : MonoBehaviourPun, IStateSaveable
    {

        /// <summary>
        /// Peak lift of the arc, added on top of oldHeight.
        /// </summary>
        const float max_height = 1.2f;
        /// <summary>
        /// Seconds until the drop ends. The arc is half a sine period over this span.
        /// </summary>
        const float move_time = 0.5f;
        const float startHeight = 0.6f;
        /// <summary>
        /// Initial timer value. The arc starts partway up: sin(0.084/0.5·π)·1.2 ≈ 0.60, and the
        /// visible toss lasts 0.5 − 0.084 = 0.416 s.
        /// </summary>
        const float start_time = 0.084f;
        Vector3 move_speed;
        float speed_x;
        float speed_y;
        float timer;
        float total_time;
        Transform noumenon;
        /// <summary>
        /// Rest height of the noumenon child. It is read once in Start and put back when the drop
        /// ends.
        /// </summary>
        float oldHeight;
        Vector3 noumenon_pos;
        /// <summary>
        /// Local position just after reparenting, before pos is applied. It is sent with
        /// FocusResetPos when movement is blocked.
        /// </summary>
        Vector3 start_pos;


        DDSystem ddSystem;


        MoveCollideDetector moveCollideDetector;

        public bool IsDropping
        {
            get
            {
                return m_isDropping;
            }
            set
            {
                m_isDropping = value;
            }
        }
        bool m_isDropping;
        Item m_item;
        public Item item
        {
            get
            {
                if (m_item == null)
                {
                    m_item = GetComponent<Item>();
                }
                return m_item;
            }
        }


        private void OnEnable()
        {
            // Registers for snapshots only while enabled. The null-conditional call skips
            // registration if no manager exists.
            ND.LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            ND.LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        void Start()
        {
            noumenon = this.transform.Find("noumenon");
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            moveCollideDetector = transform.Find("shadow").gameObject.AddComponent<MoveCollideDetector>();

            // Read before any drop lifts the child, so it is the resting height.
            oldHeight = this.noumenon.transform.localPosition.y;

            GameObject effectReersouce = Resources.Load<GameObject>("item_effect");
            GameObject effect = Instantiate(effectReersouce);
            effect.transform.parent = this.transform;
            effect.transform.localPosition = new Vector3(0, 0, -1);
            effect.name = effectReersouce.name;



            // If RpcDropWithSpeed ran before Start, its null check skipped the detector, so the
            // detector is enabled here once it exists.
            if (IsDropping)
            {
                moveCollideDetector.enabled = true;
            }
        }

        bool isInit;
        protected virtual void Update()
        {
            if (IsDropping)
            {
                // Copies speed_x/speed_y into move_speed once per drop. RpcDropWithSpeed clears
                // isInit so the next drop picks up its new speeds.
                if (!isInit)
                {
                    Init();
                }
                timer += Time.deltaTime;
                if (timer >= move_time)
                {
                    IsDropping = false;
                    Entity et = GetComponent<Entity>();
                    if (et != null)
                    {
                        et.isSyncNoumenon_y = false;
                    }

                    // Ends the sync timer that RpcDropWithSpeed set to 0.25.
                    item.ResetSyncPosTimer = 0;
                    noumenon.transform.localPosition = new Vector3(0, oldHeight, 0f);
                    if (null != moveCollideDetector)
                    {
                        moveCollideDetector.enabled = false;
                    }
                }
                else
                {
                    // Example: at timer 0.25 the lift is sin(π/2)·1.2 = 1.2, the peak, and it
                    // returns to 0 as timer nears 0.5.
                    float noumenon_offsetY = Mathf.Sin((timer) / (move_time) * Mathf.PI) * max_height;
                    noumenon.transform.localPosition = new Vector3(0, noumenon_offsetY + oldHeight, 0f);

                    // A blocked direction zeroes its speed component for the rest of the drop,
                    // because move_speed is rebuilt only by Init.
                    if (!item.moveHandler.canLeft && move_speed.x < 0)
                    {
                        move_speed.x = 0;
                    }
                    else if (!item.moveHandler.canRight && move_speed.x > 0)
                    {
                        move_speed.x = 0;
                    }
                    if (!item.moveHandler.canUp && move_speed.y > 0)
                    {
                        move_speed.y = 0;
                    }
                    else if (!item.moveHandler.canDown && move_speed.y < 0)
                    {
                        move_speed.y = 0;
                    }
                    if (item.moveHandler.isBlock())
                    {
                        // Sent to this object and its children. Having no receiver is allowed.
                        this.gameObject.BroadcastMessage("FocusResetPos", start_pos, SendMessageOptions.DontRequireReceiver);
                    }

                    // Moves in parent space, which is item_layer after the RPC, at move_speed
                    // units per second.
                    transform.localPosition += move_speed * Time.deltaTime;
                }
            }
        }

        void Init()
        {
            move_speed = new Vector3(speed_x, speed_y, 0);
            isInit = true;
        }

        public void Drop(Vector3 pos)
        {
            // Only the owner starts a drop. The RPC then runs on all clients, the owner included.
            if (!photonView.IsMine)
            {
                return;
            }
            // Each axis is random in [-3, 3] units per second.
            float speedX = UnityEngine.Random.Range(-3f, 3f);
            float speedY = UnityEngine.Random.Range(-3f, 3f);

            speed_x = speedX;
            speed_y = speedY;

            photonView.RPC("RpcDropWithSpeed", RpcTarget.All, speedX, speedY, pos);
        }

        public void Drop(float speedX, float speedY, Vector3 pos)
        {
            if (!photonView.IsMine)
            {
                return;
            }
            speed_x = speedX;
            speed_y = speedY;
            photonView.RPC("RpcDropWithSpeed", RpcTarget.All, speed_x, speed_y, pos);
        }

        [PunRPC]
        void RpcDropWithSpeed(float speedX, float speedY, Vector3 pos)
        {

            // Looked up here as well because the RPC can arrive before Start.
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            item.ResetSyncPosTimer = 0.25f;
            item.SyncPosLerpFactor_Increasing_Duration = 0.25f;
            item.ResetSyncPosUsingLerpTimer = 0.1f;

            speed_x = speedX;
            speed_y = speedY;
            isInit = false;

            IsDropping = true;

            // The parent setter keeps the world position, so start_pos is the old world position
            // expressed in item_layer space. pos is then applied in that same space.
            this.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;
            start_pos = this.transform.localPosition;
            // Starting at start_time rather than 0 skips the first part of the arc.
            timer = start_time;

            item.moveHandler.reset();

            this.transform.localPosition = pos;

            if (null != moveCollideDetector)
            {
                moveCollideDetector.enabled = true;
            }
        }

        public void SetSaveState(TorritroStateObject saveDict) 
        {
            saveDict.SetAttribute("siblingIndex", transform.GetSiblingIndex());
            if (transform.parent)
            {
                // Written only when a parent exists.
                saveDict.SetAttribute("parent", Utility.ParseToLudeoNull(transform.parent.name));
            }
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("timer", timer);
            saveDict.SetAttribute("noumenon.localPosition", noumenon.transform.localPosition);
            saveDict.SetAttribute("speed_x", speed_x);
            saveDict.SetAttribute("speed_y", speed_y);
            saveDict.SetAttribute("moveCollideDetector.enabled", moveCollideDetector.enabled);
            saveDict.SetAttribute("m_isDropping", m_isDropping);
            saveDict.SetAttribute("isInit", isInit);
            saveDict.SetAttribute("start_pos", start_pos);

            // siblingIndex, parent, path and key are written here, but RestoreState below does not
            // read them.
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));

        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict) 
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict) 
        {
            saveDict.TryGetAttribute("move_speed", ref move_speed);
            // Out arguments are always assigned by the callee, so each field read with out is
            // overwritten whether or not its key exists.
            saveDict.TryGetAttribute("timer", out timer);

            // noumenon and moveCollideDetector are set only in Start, so these steps are skipped
            // if restoring before Start ran.
            if (noumenon)
            {
                // Starts as the zero vector, which is the value applied if the read leaves it
                // unchanged.
                Vector3 noumenon_localPosition = default;
                saveDict.TryGetAttribute("noumenon.localPosition", ref noumenon_localPosition);
                noumenon.transform.localPosition  = noumenon_localPosition;
            }

            saveDict.TryGetAttribute("speed_x", out speed_x);
            saveDict.TryGetAttribute("speed_y", out speed_y);

            if (moveCollideDetector)
            {
                bool moveCollideDetector_enabled;
                saveDict.TryGetAttribute("moveCollideDetector.enabled", out moveCollideDetector_enabled);
                moveCollideDetector.enabled = moveCollideDetector_enabled;
            }

            saveDict.TryGetAttribute("m_isDropping", out m_isDropping);
            saveDict.TryGetAttribute("isInit", out isInit);
            saveDict.TryGetAttribute("start_pos", ref start_pos);

        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            // Uses the same path helper as the saved path, with the last flag set to true instead
            // of false.
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
