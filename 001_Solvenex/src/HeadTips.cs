/*
 * Shows a player-number marker sprite, 1P to 4P, that follows a character's facing. SetTips picks
 * the sprite and stores the character. Each frame, Update then copies one of two scales onto this
 * transform, depending on whether the character's x scale is negative.
 */
using UnityEngine;

public class HeadTips : MonoBehaviour
{
    public Sprite sprite_1p;
    public Sprite sprite_2p;
    public Sprite sprite_3p;
    public Sprite sprite_4p;

    public enum PlayerNum
    {
        Player_1,
        Player_2,
        Player_3,
        Player_4,
    }

    Transform character;
    /// <summary>
    /// Hidden from the Inspector and not saved, so code must assign normal_vec and turn_vec. Until
    /// then both are Vector3.zero.
    /// </summary>
    [System.NonSerialized]public Vector3 normal_vec;
    [System.NonSerialized]public Vector3 turn_vec;
    // Use this for initialization
    void Start ()
    {
        
	}

    public void SetTips(PlayerNum player_num, Transform character)
    {
        this.character = character;

        // Needs a SpriteRenderer on this same object; an enum value outside the four cases leaves
        // the sprite unchanged.
        SpriteRenderer body_renderer = GetComponent<SpriteRenderer>();
        switch(player_num)
        {
            case PlayerNum.Player_1:
                body_renderer.sprite = sprite_1p;
                break;
            case PlayerNum.Player_2:
                body_renderer.sprite = sprite_2p;

                break;
            case PlayerNum.Player_3:
                body_renderer.sprite = sprite_3p;

                break;
            case PlayerNum.Player_4:
                body_renderer.sprite = sprite_4p;
                break;
        }
     }

    void Update()
    {
        if (null != character)
        {
            // A negative x scale is read as the character facing the other way.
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
