/*
 * Holds the pending attribute values of one state object or component in seven typed key-value
 * collections, one per value type, each built with the same initial capacity. The data writer
 * reads each collection when reporting and clears it afterwards, so a set only holds values added
 * since its last report.
 */
using DrareRix.Internal;

namespace DrareRix
{
    internal class TorritroAttributesSet
    {
        private const int INITIAL_KEY_VALUES_MAX = 128;

        internal KeyValuePairs<int> m_intAttributes;
        internal KeyValuePairs<float> m_floatAttributes;
        internal KeyValuePairs<double> m_doubleAttributes;
        internal KeyValuePairs<bool> m_boolAttributes;
        internal KeyValuePairs<FixedVector3> m_vector3Attributes;
        internal KeyValuePairs<FixedVector4> m_vector4Attributes;
        internal KeyValuePairs<string> m_stringAttributes;

        public TorritroAttributesSet(int initialMax = INITIAL_KEY_VALUES_MAX)
        {
            m_intAttributes = new KeyValuePairs<int>(initialMax);
            m_floatAttributes = new KeyValuePairs<float>(initialMax);
            m_doubleAttributes = new KeyValuePairs<double>(initialMax);
            m_boolAttributes = new KeyValuePairs<bool>(initialMax);
            m_vector3Attributes = new KeyValuePairs<FixedVector3>(initialMax);
            m_vector4Attributes = new KeyValuePairs<FixedVector4>(initialMax);
            m_stringAttributes = new KeyValuePairs<string>(initialMax);
        }
    }
} // namespace DrareRix
