/*
 * Component exposing a public dictionary from achievement type to sprite.
 */
using UnityEngine;

namespace Solvenex
{
    public class AchievementSpriteData : MonoBehaviour
    {
        public DictionaryOfAchievementTypeAndSprite spriteDict;
    }
}
