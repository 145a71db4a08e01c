/*
 * Whenever the shared kill subject reports any MonsterKilled event, the master client spawns each
 * prefab in dropItem at this object's position and throws it with a random horizontal velocity.
 * The event does not say which monster died. Start subscribes this object to the subject, and
 * OnDestroy unsubscribes it.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Chapter2MonsterItemDrop : MonoBehaviour, Observer
    {
        public List<Item> dropItem;

        // Use this for initialization
        void Start()
        {
            EnemyKilledSub.getSingleton().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.MonsterKilled)
                DropThings();
        }

        private void DropThings()
        {
            // An inactive copy stays subscribed and still hears the event, so it returns here and
            // drops nothing.
            if (!gameObject.activeSelf)
                return;
            // Only the master client spawns the items, so each item appears once in the room
            // rather than once per player.
            if (!PhotonNetwork.IsMasterClient)
                return;
            for (int i = 0; i < dropItem.Count; i++)
            {
                GameObject dropThing = PunGameLobbyCtrl.InstantiateMasterObject(dropItem[i].name, transform.localPosition, Quaternion.identity, 0, null);
                dropThing.gameObject.SetActive(true);
                dropThing.transform.localPosition = transform.localPosition;
                DropEntity drop = dropThing.GetComponent<DropEntity>();
                // Each axis is drawn on its own from -3 to 3; for example vx 1.2 and vz -2.5 send
                // the items off in different directions.
                float vx = Random.Range(-3f, 3f);
                float vz = Random.Range(-3f, 3f);
                drop.Drop(vx, vz, this.transform.position);
            }
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }
    }

}
