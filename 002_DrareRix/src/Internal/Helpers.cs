namespace DrareRix.Internal
{
    /// <summary>
    /// Helpers over raw int buffers of key hashes, as used by ResizeableHashOrder. A buffer holds
    /// itemsCount used entries; an entry's index is its insertion order.
    /// </summary>
    internal static class Helpers
    {
        /// <summary>
        /// A hash of the key's characters that stays the same across runs (FNV-1a).
        /// </summary>
        public static int GetHashCode(string key)
        {
            unchecked
            {
                uint hash = 2166136261;
                for (int i = 0; i < key.Length; i++)
                {
                    hash = (hash ^ key[i]) * 16777619;
                }
                return (int)hash;
            }
        }

        /// <summary>
        /// Returns the index of the hash, appending it when absent (the caller makes room first).
        /// </summary>
        public static unsafe int AddOrGetItemInArray(int hash, int* array, int bufferSize, int itemsCount, out int newItemsCount)
        {
            for (int i = 0; i < itemsCount; i++)
            {
                if (array[i] == hash)
                {
                    newItemsCount = itemsCount;
                    return i;
                }
            }

            if (itemsCount >= bufferSize)
            {
                throw new System.IndexOutOfRangeException("Hash buffer is full.");
            }

            array[itemsCount] = hash;
            newItemsCount = itemsCount + 1;
            return itemsCount;
        }

        /// <summary>
        /// Removes the hash, shifting later entries down; returns the new count and the removed
        /// index (-1 when absent).
        /// </summary>
        public static unsafe int RemoveItemFromArray(int hash, int* array, int bufferSize, int itemsCount, out int removedIndex)
        {
            removedIndex = -1;
            for (int i = 0; i < itemsCount; i++)
            {
                if (array[i] == hash)
                {
                    removedIndex = i;
                    break;
                }
            }

            if (removedIndex < 0)
            {
                return itemsCount;
            }

            for (int i = removedIndex; i < itemsCount - 1 && i + 1 < bufferSize; i++)
            {
                array[i] = array[i + 1];
            }
            return itemsCount - 1;
        }
    }
}
