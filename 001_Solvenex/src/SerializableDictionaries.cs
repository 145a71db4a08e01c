using System;
using System.Collections.Generic;

namespace Solvenex
{
    /// <summary>
    /// Dictionaries filled in the Inspector: one concrete class per key and value type, since the
    /// serializer does not take generic fields.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    /// <summary>
    /// A text in every language. LoadDialogCtrl copies num along with the texts.
    /// </summary>
    [Serializable]
    public class DictionaryOfGameLanguageAndString : SerializableDictionary<GameLanguage, string>
    {
        public int num;
    }

    [Serializable]
    public class DictionaryOfGameLanguageAndSprite : SerializableDictionary<GameLanguage, UnityEngine.Sprite> { }

    [Serializable]
    public class DictionaryOfKeyTypeAndSprite : SerializableDictionary<InputController.KeyType, UnityEngine.Sprite> { }

    [Serializable]
    public class DictionaryOfAchievementTypeAndSprite : SerializableDictionary<AchievementType, UnityEngine.Sprite> { }

    [Serializable]
    public class DictionaryOfStringAndSprite : SerializableDictionary<string, UnityEngine.Sprite> { }
}
