/*
 * A networked extra object type that adds no members of its own to ExtraObjInNet.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class TransBowDB : ExtraObjInNet
    {

    }
}
