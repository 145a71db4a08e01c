/*
 * Measures how often Photon serialization updates arrive for this networked object. The owner
 * sends a bool that flips on every send, so each update carries a value. Every receiver records
 * PhotonNetwork.Time when an update arrives, keeps the last five times, and GetAverageNetInterval
 * gives the mean gap between them.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Collections.Generic;

namespace Solvenex
{
public class MyPhotonNetRecorder : MonoBehaviourPun, IPunObservable
{
    [System.NonSerialized]
    public int signal = -1;
    /// <summary>
    /// 记录了数据接收的时间，用于计算网络间隔
    /// </summary>
    [System.NonSerialized]
    public Queue<double> m_NetFrameTime = new Queue<double>();

    bool _PhotonSerialize_bool;
    void Start()
    {
        Transform parent = DDSystem.Instance.transform.Find("MyPhotonNetRecorder");
        if (parent == null)
        {
            parent = new GameObject("MyPhotonNetRecorder").transform;
            parent.parent = DDSystem.Instance.transform;
        }

        
        transform.parent = parent;
        // The object must be instantiated with instantiation data whose first element is an int,
        // or these casts throw.
        signal = (int)((object[])photonView.InstantiationData)[0];
        this.name = "MyPhotonNetRecorder" + signal.ToString();

    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(_PhotonSerialize_bool);
            _PhotonSerialize_bool = !_PhotonSerialize_bool;
        }
        else
        {
            var any = stream.ReceiveNext();
            m_NetFrameTime.Enqueue(PhotonNetwork.Time);

            if (m_NetFrameTime.Count > 5)
            {
                m_NetFrameTime.Dequeue();
            }
        }
    }

    /// <summary>
    /// Returns 0.05 until at least three samples exist. For example, times of 10.00, 10.05, 10.10,
    /// 10.15 and 10.20 give 0.20 / 4 = 0.05 seconds.
    /// </summary>
    public float GetAverageNetInterval()
    {
        var sArr = m_NetFrameTime.ToArray();

        if (sArr.Length < 3)
        {
            return 0.05f;
        }

        return (float)(sArr[sArr.Length - 1] - sArr[0]) / (sArr.Length - 1);
    }
}
}
