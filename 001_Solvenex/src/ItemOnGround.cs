/*
 * Bobs the item's "noumenon" child up and down while it lies on the ground. It pauses while its
 * PhotonView is inactive, while it is dropping or once it is picked up.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class ItemOnGround : MonoBehaviour
    {
        private Item item;
        private DropEntity m_dropEnt;
        private Transform noumenon;
        private float timer;
        private float y_init;
        PhotonView punEntity;
        PhotonView ptView;
        
        // Use this for initialization
        void Start()
        {
            noumenon = transform.Find("noumenon");
            timer = 0;
            y_init = noumenon.transform.localPosition.y;
            m_dropEnt = GetComponent<DropEntity>();
            ptView = GetComponent<PhotonView>();
            item = GetComponent<Item>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!ptView.isActived)
            {
                return;
            }

            if (null != m_dropEnt && m_dropEnt.IsDropping)
            {
                return;
            }

            if (null != item && item.isPickup)
            {
                return;
            }

            // timer moves back and forth between 0 and interval, reversing direction when it
            // passes either end.
            timer += Time.deltaTime * dir;

            if (timer > interval)
            {
                dir = -1;
            }
            else if (timer < 0)
            {
                dir = 1;
            }

            // sin(timer / interval * PI) runs 0, 1, 0 as timer goes from 0 to 1. At timer 0.5 the
            // body sits 0.1 above its starting height, so it makes one rise and fall per second.
            var new_y = y_init + y_diff * Mathf.Sin((timer / interval) * Mathf.PI);
            var pos = noumenon.transform.localPosition;
            pos.y = new_y;
            noumenon.transform.localPosition = pos;
        }

        private float interval = 1f;
        private int dir = 1;
        private float y_diff = 0.1f;
    }
}
