/*
 * Keeps a growing buffer of int hashes in unmanaged memory and reports an index in that buffer for
 * each string key, hashed through Helpers.GetHashCode. AddOrGetHashIndex grows the buffer when it
 * is full, then hands it to Helpers.AddOrGetItemInArray, which also gives back the new item count.
 * Remove lets Helpers.RemoveItemFromArray set the count and never shrinks the buffer. The block
 * comes from Marshal.AllocHGlobal and is freed by Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal class ResizeableHashOrder : IDisposable
    {
        private static readonly int sizeOfInt = sizeof(int);//convenience

        private unsafe int* m_hashes;
        private int m_itemsCount = 0;

        private bool disposed = false;
        private int m_currentBufferSize;

        public unsafe ResizeableHashOrder(int initialSize = 16)
        {
            m_currentBufferSize = initialSize;
            m_itemsCount = 0;
            m_hashes = (int*)Marshal.AllocHGlobal(sizeOfInt * m_currentBufferSize).ToPointer();
        }

        public unsafe void AddOrGetHashIndex(string key, out int indexOfHash)
        {
            int hash = Helpers.GetHashCode(key);

            if (m_itemsCount == m_currentBufferSize)
            {
                // Grows to three times the current size when full, e.g. 16 to 48, before the
                // helper may write one more hash.
                ResizeIfNecessary(m_currentBufferSize + m_currentBufferSize * 2);
            }

            indexOfHash = Helpers.AddOrGetItemInArray(hash, m_hashes, m_currentBufferSize, m_itemsCount, out m_itemsCount);
        }

        public unsafe void Remove(string key)
        {
            int hash = Helpers.GetHashCode(key);

            m_itemsCount = Helpers.RemoveItemFromArray(hash, m_hashes, m_currentBufferSize, m_itemsCount, out int _);
        }

        private unsafe void ResizeIfNecessary(int newSize)
        {
            IntPtr mem = Marshal.AllocHGlobal(sizeof(int) * newSize);
            int* arrayForData = (int*)mem.ToPointer();

            // Copies only the first m_itemsCount hashes; AllocHGlobal does not zero memory, so the
            // rest of the new block is uninitialized.
            for (int i = 0; i < newSize && i < m_itemsCount; i++)
            {
                arrayForData[i] = m_hashes[i];
            }
            Marshal.FreeHGlobal((IntPtr)m_hashes);
            m_hashes = arrayForData;
            m_currentBufferSize = newSize;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            // The flag keeps FreeHGlobal from running twice on the same block.
            if (!disposed)
            {
                Marshal.FreeHGlobal((IntPtr)m_hashes);
                m_hashes = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ResizeableHashOrder()
        {
            Dispose(false);
        }
    }
}
