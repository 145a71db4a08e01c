/*
 * Copies Unity vectors and quaternions into float arrays taken from two fixed-size ring pools, so
 * building a FixedVector3 or FixedVector4 allocates no new array. MemoryPools keeps one static
 * instance that preallocates 100,000 arrays per pool when the class is first used. Each
 * FixedVector constructor takes the next array from the matching pool and overwrites its elements.
 * Because the pools wrap around, an array is handed out again 100,000 calls later and rewritten,
 * so a Values array keeps its contents only until its pool has cycled.
 */
using UnityEngine;

namespace DrareRix.Internal
{
    #region Pools
    internal class FloatPool
    {
        private float[][] m_pool;
        private int m_head;
        private int m_poolSize;

        public FloatPool(int floatsPerItem, int poolSize)
        {
            m_poolSize = poolSize;
            m_head = 0;
            m_pool = new float[poolSize][];

            for (int i = 0; i < poolSize; ++i)
            {
                m_pool[i] = new float[floatsPerItem];
            }
        }

        public float[] Next()
        {
            var item = m_pool[m_head];
            // Advances the head modulo the pool size. With a pool of 3, calls return items 0, 1,
            // 2, 0, ..., so a caller shares its array with the call made poolSize steps earlier.
            m_head = (m_head + 1) % m_poolSize;
            return item;
        }

        public void Clear()
        {
            // Only the array of arrays is dropped; m_head and m_poolSize keep their values.
            m_pool = null;
        }
    }

    internal class MemoryPools
    {
        //only Pure float[] because there is no reinterpret cast in C#
        private FloatPool m_vector3pool;
        private FloatPool m_vector4pool;

        //singleton pattern
        static MemoryPools m_instance = new MemoryPools();

        //Only called initially to reserve memory for buffering
        private MemoryPools()
        {
            m_vector3pool = new FloatPool(3, 100_000);
            m_vector4pool = new FloatPool(4, 100_000);
        }

        //called upon quit to release memory
        public static void Dispose()
        {
            m_instance.m_vector3pool.Clear();
            m_instance.m_vector4pool.Clear();
            m_instance.m_vector3pool = null;
            m_instance.m_vector4pool = null;
        }

        //entry points
        public static float[] GetMemForVector3()
        {
            return m_instance.m_vector3pool.Next();
        }

        public static float[] GetMemForVector4()
        {
            return m_instance.m_vector4pool.Next();
        }
    }
    #endregion Pools

    internal struct FixedVector3
    {
        public float[] Values;

        public FixedVector3(Vector3 vector3)
        {
            // The pooled array is shared by reference, so copies of this struct see the same three
            // floats.
            Values = MemoryPools.GetMemForVector3();
            Values[0] = vector3.x;
            Values[1] = vector3.y;
            Values[2] = vector3.z;
        }
    }

    internal struct FixedVector4
    {
        public float[] Values;

        public FixedVector4(Quaternion quaternion)
        {
            Values = MemoryPools.GetMemForVector4();
            Values[0] = quaternion.x;
            Values[1] = quaternion.y;
            Values[2] = quaternion.z;
            Values[3] = quaternion.w;
        }

        public FixedVector4(Vector4 vector4)
        {
            Values = MemoryPools.GetMemForVector4();
            Values[0] = vector4.x;
            Values[1] = vector4.y;
            Values[2] = vector4.z;
            Values[3] = vector4.w;
        }
    }
}
