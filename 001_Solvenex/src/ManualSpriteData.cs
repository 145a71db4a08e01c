/*
 * Holds seven lookup tables from string to sprite, one each for coins, equipment, props, potions,
 * supplies, monsters and bosses. Each table is created empty and exposed as a public field, and
 * the component has no behaviour of its own.
 */
using UnityEngine;

namespace Solvenex
{
    public class ManualSpriteData : MonoBehaviour
    {
        public DictionaryOfStringAndSprite coinSpriteDict = new DictionaryOfStringAndSprite();
        public DictionaryOfStringAndSprite equipmentSpriteDict = new DictionaryOfStringAndSprite();
        public DictionaryOfStringAndSprite propsSpriteDict = new DictionaryOfStringAndSprite();
        public DictionaryOfStringAndSprite potionSpriteDict = new DictionaryOfStringAndSprite();
        public DictionaryOfStringAndSprite supplySpriteDict = new DictionaryOfStringAndSprite();
        public DictionaryOfStringAndSprite monsterSpriteDict = new DictionaryOfStringAndSprite();
        public DictionaryOfStringAndSprite bossSpriteDict = new DictionaryOfStringAndSprite();
    }

}
