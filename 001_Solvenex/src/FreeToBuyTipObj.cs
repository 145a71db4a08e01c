/*
 * Mirrors a character's horizontal facing onto this tip object each frame, scaling it by turn_vec
 * while the character's x scale is negative and by normal_vec otherwise.
 */
using System;
using UnityEngine;

//免费购买提醒UI挂的脚本

public class FreeToBuyTipObj : MonoBehaviour
{
    [NonSerialized]
    public Transform character;
    [NonSerialized]
    public Vector3 normal_vec;
    [NonSerialized]
    public Vector3 turn_vec;

    private void Update()
    {
        if (character != null)
        {
            if (character.localScale.x < 0)
            {
                transform.localScale = turn_vec;
            }
            else
            {
                transform.localScale = normal_vec;
            }
        }
    }
}
