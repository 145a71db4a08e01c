/*
 * Stores string keys and values of type T in two parallel arrays in insertion order, and grows
 * both arrays together when they are full. Keys may repeat, and Clear only resets the count, so
 * old entries stay in place until later adds overwrite them.
 */
namespace DrareRix.Internal
{
    internal class KeyValuePairs<T>
    {
        private string[] m_keys;
        private T[] m_values;

        private int m_count;
        private int m_max;
        private readonly float m_resizeValue;

        public int Count => m_count;

        public KeyValuePairs(int initialMax)
        {
            m_resizeValue = 1.5f; // Provided value is *1.5 on resize
            m_max = initialMax;
            m_keys = new string[initialMax];
            m_values = new T[initialMax];
        }

        /// <summary>
        /// Returns the backing arrays themselves, not copies. Only the first count slots are valid,
        /// and a later Resize swaps in new arrays.
        /// </summary>
        public void GetContent(out string[] keys, out T[] values, out int count)
        {
            keys = m_keys;
            values = m_values;
            count = m_count;
        }

        public void Add(string key, T value)
        {
            // Resize
            if (m_count == m_max)
            {
                Resize();
            }

            // Add
            m_keys[m_count] = key;
            m_values[m_count] = value;

            m_count++;
        }

        public void Clear()
        {
            m_count = 0;
        }

        private void Resize()
        {
            // Grows by 1.5 and truncates, so 4 becomes 6 and 3 becomes 4. For 0 or 1 the product
            // does not exceed m_max, so it falls back to m_max + 1.
            int newMax = (int)(m_max * m_resizeValue);
            if (newMax <= m_max)
            {
                newMax = m_max + 1;
            }
            var newValues = new T[newMax];

            for (int i = 0; i < m_count; i++)
            {
                newValues[i] = m_values[i];
            }

            var newKeys = new string[newMax];
            for (int i = 0; i < m_count; i++)
            {
                newKeys[i] = m_keys[i];
            }

            m_keys = newKeys;
            m_values = newValues;
            m_max = newMax;
        }
    }
}
