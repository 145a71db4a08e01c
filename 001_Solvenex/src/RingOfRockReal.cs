/*
 * On the master client only, Update watches the owner of this picked-up treasure for the
 * base-layer fellDown state. Each detection starts a trigger_cd cooldown and sends RpcAddShield to
 * all clients. On each client, after 0.3 s, the owner's WhiteHp is raised to shield_percent of
 * maxHp, never lowered, and a shield_effect is parented under the owner's noumenon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;
using static Solvenex.Debuff;
using DrareRix;

public class RingOfRockReal : PropTreasure
{
    public int shield_percent;
    public float trigger_cd;

    public GameObject shield_effect;

    #region 
    private float trigger_timer;

    #endregion
    void Update()
    {
        if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            return;

        if (!props.isPickup)
            return;

        if (props.Owner == null)
            return;

        if (trigger_timer > 0)
        {
            trigger_timer -= Time.deltaTime;
            return;
        }

        if (props.Owner.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.fellDown"))
        {
            trigger_timer = trigger_cd;
            DDSystem.FuncRpcVoid rpc = new DDSystem.FuncRpcVoid(RpcAddShield);
            ddSystem.CallRpcByViewID(Photon.Pun.RpcTarget.All, rpc, photonView.ViewID);
        }
    }

    void RpcAddShield()
    {
        StartCoroutine(AddShieldProcess());
    }

    IEnumerator AddShieldProcess()
    {
        yield return new WaitForSeconds(0.3f);

        // Example: maxHp 150 with shield_percent 25 gives floor(37.5) = 37.
        int shieldValue = Mathf.FloorToInt(props.Owner.propertiesInspector.maxHp * shield_percent / 100.0f);
        if (props.Owner.propertiesInspector.WhiteHp < shieldValue)
        {
            props.Owner.propertiesInspector.WhiteHp = shieldValue;

        }

        GameObject effect = Instantiate(shield_effect);
        effect.transform.parent = props.Owner.transform.Find("noumenon");
        effect.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.02f);
    }
}
