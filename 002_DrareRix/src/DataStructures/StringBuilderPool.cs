using System.Text;

namespace DrareRix.DataStructures
{
    /// <summary>
    /// Pool for StringBuilder objects instead of creating them at runtime and letting GC collect them.
    /// </summary>
    internal class StringBuilderPool
    {
        private readonly int MAX_SIZE;
        private StringBuilder[] m_items;
        private int m_index;

        /// <summary>
        /// Builds every builder up front. size must be at least 1, or GetNextItem divides by zero.
        /// </summary>
        public StringBuilderPool(int size, int itemSize)
        {
            MAX_SIZE = size;
            m_items = new StringBuilder[size];
            m_index = 0;

            for (int i = 0; i < size; i++)
            {
                m_items[i] = new StringBuilder(itemSize);
            }
        }

        public void Clear()
        {
            // Simple clear index so overwritten is okay.
            m_index = 0;
        }

        public void GetNextItem(out StringBuilder item)
        {
            item = m_items[m_index];
            item.Length = 0; // Clears any data
            // Cycles through the builders, so the call made size calls after this one gets the
            // same builder back cleared. Callers must finish with a builder before the pool wraps
            // around.
            m_index = (m_index + 1) % MAX_SIZE;
        }
    }
}
