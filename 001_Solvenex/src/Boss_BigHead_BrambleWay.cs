/*
 * Fades out the sprites of a bramble barrier, then moves its colliders away so the path opens.
 */
using Solvenex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
public class Boss_BigHead_BrambleWay : MonoBehaviour
{
    BoxCollider2D[] move_collider;
    SpriteRenderer[] sr_list;

    /// <summary>
    /// Caches the child colliders and sprites that BossDie works on later.
    /// </summary>
    private void Start()
    {
        move_collider = GetComponentsInChildren<BoxCollider2D>();
        sr_list = GetComponentsInChildren<SpriteRenderer>();
    }

    public void BossDie()
    {
        StartCoroutine(bossDieProcess());
    }


    /// <summary>
    /// Fades each sprite's alpha by 0.4 per second, so full alpha takes 2.5 s. The loop ends on the
    /// frame a sprite reaches zero.
    /// </summary>
    IEnumerator bossDieProcess()
    {
        while (true)
        {
            bool isAllOver = false;
            for (int i = 0; i < sr_list.Length; i++)
            {
                SpriteRenderer sr_iter = sr_list[i];

                if (sr_iter != null)
                {
                    Color color = sr_iter.color;
                    color.a -= Time.deltaTime * 0.4f;
                    if (color.a <= 0)
                    {
                        color.a = 0;
                        isAllOver = true;
                    }
                    sr_iter.color = color;
                }
            }
            if (isAllOver)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        //collider
        Vector2 temp_offset = Vector2.zero;
        // Moving each box collider's offset 100 units up shifts it far from the barrier without
        // disabling it.
        temp_offset.y = 100;
        for (int i = 0; i < move_collider.Length; i++)
        {
            if (move_collider[i] != null)
            {
                move_collider[i].offset = temp_offset;
            }
        }
    }
}
}
