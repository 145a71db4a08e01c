/*
 * Using the item summons a monster near the owner; on the master client it first spawns a chest
 * parked at (1000, 1000). The master then watches the monster in Update. Once the monster is dead,
 * it waits 0.8 seconds, drops the chest at the monster's position and destroys the item. The
 * global random state is saved and restored around the seeded offset draw.
 */
using System.Collections;
using UnityEngine;
namespace Solvenex
{

    public class LostPendent : PropActive
    {
        public GameObject monster_prefab;
        public GameObject chest_prefab;

        Monster monster=null;
        GameObject chest_obj =null;
        bool isBornChest;
        /// <summary>
        /// In this class only BornChest assigns this, and only on the master; elsewhere it stays
        /// -1.
        /// </summary>
        int sync_seed = -1;

        public override void Start()
        {
            base.Start();
        }

        void Update()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            //死了掉宝箱
            if ((null != monster) && (!monster.IsAlive) && (!isBornChest))
            {
                // Set before the coroutine starts, so the drop is scheduled once even though
                // Update keeps seeing the dead monster.
                isBornChest = true;
                StartCoroutine(CheatDropDelay(monster.transform.localPosition));
            }
        }
        IEnumerator CheatDropDelay(Vector3 chest_pos)
        {
            yield return new WaitForSeconds(0.8f);
            chest_obj.GetComponent<Chest>().RpcFallToGround(chest_pos);
            props.DestorySelf();
        }
        public override void Use()
        {
            base.Use();
            BornChest();
            //用同步种子生成 怪


            var state = UnityEngine.Random.state;
            // The offset is drawn from sync_seed, so the same seed yields the same position.
            // Integer Range(-2, 3) gives -2 to 2, and Range(-1, 2) gives -1 to 1.
            UnityEngine.Random.InitState(sync_seed);

            //召唤特效
            Vector3 pos = props.Owner.transform.localPosition;
            pos.x += UnityEngine.Random.Range(-2, 3);
            pos.y += UnityEngine.Random.Range(-1, 2);

            var birthEffect = ddSystem.effectsMgr.getEffectByName("summon_effect");
            birthEffect.transform.localPosition = pos;
            //怪物
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                var obj = PunGameLobbyCtrl.InstantiateMasterObject(monster_prefab.name, pos, Quaternion.identity);
                monster = obj.GetComponent<Monster>();
                obj.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                obj.transform.position = pos;
            }
            UnityEngine.Random.state = state;
        }
        void BornChest()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            var obj = PunGameLobbyCtrl.InstantiateMasterObject(chest_prefab.name, new Vector3(1000, 1000, 0), Quaternion.identity);
            obj.transform.position = new Vector3(1000, 1000, 0);
            sync_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            chest_obj = obj.gameObject;
        }
    }
}
