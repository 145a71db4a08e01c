using System;
using System.Collections.Concurrent;
using Unity.Collections;

namespace DrareRix.MediaCapture
{
    /// <summary>
    /// Pool of equally sized native buffers. Starts with initialCount buffers and grows up to
    /// maxCount; Rent returns null when all of them are out. Rent and Return may run on different
    /// threads.
    /// </summary>
    internal class NativeArrayPool<T> : IDisposable where T : struct
    {
        private readonly ConcurrentBag<NativeArray<T>> m_free = new ConcurrentBag<NativeArray<T>>();
        private readonly int m_length;
        private readonly Allocator m_allocator;
        private readonly int m_maxCount;
        private int m_createdCount;
        private bool m_disposed;

        public NativeArrayPool(int length, Allocator allocator, int initialCount, int maxCount)
        {
            m_length = length;
            m_allocator = allocator;
            m_maxCount = Math.Max(maxCount, initialCount);
            for (int i = 0; i < initialCount; i++)
            {
                m_free.Add(new NativeArray<T>(m_length, m_allocator));
            }
            m_createdCount = initialCount;
        }

        public NativeArray<T>? Rent()
        {
            if (m_disposed)
            {
                return null;
            }

            if (m_free.TryTake(out NativeArray<T> buffer))
            {
                return buffer;
            }

            if (System.Threading.Interlocked.Increment(ref m_createdCount) <= m_maxCount)
            {
                return new NativeArray<T>(m_length, m_allocator);
            }

            System.Threading.Interlocked.Decrement(ref m_createdCount);
            return null;
        }

        public void Return(NativeArray<T> buffer)
        {
            if (m_disposed)
            {
                buffer.Dispose();
                return;
            }

            m_free.Add(buffer);
        }

        public void Dispose()
        {
            m_disposed = true;
            while (m_free.TryTake(out NativeArray<T> buffer))
            {
                buffer.Dispose();
            }
        }
    }
}
