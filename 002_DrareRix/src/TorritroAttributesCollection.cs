using System;
using System.Collections.Generic;
using UnityEngine;
using DrareRix.Internal;

namespace DrareRix
{
    /// <summary>
    /// Collection of attributes.
    /// </summary>
    public class TorritroAttributesCollection
    {
        /// <summary>
        /// A small starting size, since components carry few attributes of each type.
        /// </summary>
        private const int INITIAL_DICTIONARY_CAPACITY = 5;

        internal Dictionary<string, int> m_torritroInt32Attributes = new Dictionary<string, int>(INITIAL_DICTIONARY_CAPACITY);

        internal Dictionary<string, float> m_torritroFloatAttributes = new Dictionary<string, float>(INITIAL_DICTIONARY_CAPACITY);

        internal Dictionary<string, double> m_torritroDoubleAttributes = new Dictionary<string, double>(INITIAL_DICTIONARY_CAPACITY);

        internal Dictionary<string, bool> m_torritroBoolAttributes = new Dictionary<string, bool>(INITIAL_DICTIONARY_CAPACITY);

        internal Dictionary<string, Vector3> m_torritroVector3Attributes = new Dictionary<string, Vector3>(INITIAL_DICTIONARY_CAPACITY);

        internal Dictionary<string, Quaternion> m_torritroQuaternionAttributes = new Dictionary<string, Quaternion>(INITIAL_DICTIONARY_CAPACITY);

        internal Dictionary<string, string> m_torritroStringAttributes = new Dictionary<string, string>(INITIAL_DICTIONARY_CAPACITY);

        /// <summary>
        /// Components keep the default capacity, unlike the typed maps.
        /// </summary>
        internal Dictionary<string, TorritroStateComponentRestore> m_torritroStateComponentRestores = new Dictionary<string, TorritroStateComponentRestore>();
        #region getters
        /// <summary>
        /// Gets all int attributes.
        /// </summary>
        /// <param name="attributes">Return value of the int attributes</param>
        public void GetAllAttributes(out Dictionary<string, int> attributes)
        {
            // Returns the live dictionary, not a copy, so changes by the caller affect this
            // collection.
            attributes = m_torritroInt32Attributes;
        }

        /// <summary>
        /// Gets all float attributes.
        /// </summary>
        /// <param name="attributes">Return value of the float attributes</param>
        public void GetAllAttributes(out Dictionary<string, float> attributes)
        {
            attributes = m_torritroFloatAttributes;
        }

        /// <summary>
        /// Gets all double attributes.
        /// </summary>
        /// <param name="attributes">Return value of the double attributes</param>
        public void GetAllAttributes(out Dictionary<string, double> attributes)
        {
            attributes = m_torritroDoubleAttributes;
        }

        /// <summary>
        /// Gets all bool attributes.
        /// </summary>
        /// <param name="attributes">Return value of the bool attributes</param>
        public void GetAllAttributes(out Dictionary<string, bool> attributes)
        {
            attributes = m_torritroBoolAttributes;
        }

        /// <summary>
        /// Gets all vector3 attributes.
        /// </summary>
        /// <param name="attributes">Return value of the vector3 attributes</param>
        public void GetAllAttributes(out Dictionary<string, Vector3> attributes)
        {
            attributes = m_torritroVector3Attributes;
        }

        /// <summary>
        /// Gets all Quaternion (normalized) attributes.
        /// </summary>
        /// <param name="attributes">Return value of the Quaternion attributes</param>
        public void GetAllAttributes(out Dictionary<string, Quaternion> attributes)
        {
            // Returns the live dictionary, as the other getters do.
            attributes = m_torritroQuaternionAttributes;
        }

        /// <summary>
        /// Gets all string attributes.
        /// </summary>
        /// <param name="attributes">Return value of the string attributes</param>
        public void GetAllAttributes(out Dictionary<string, string> attributes)
        {
            attributes = m_torritroStringAttributes;
        }

        /// <summary>
        /// Gets all state components
        /// </summary>
        /// <param name="attributes">Return value of the component restores</param>
        public void GetAllComponents(out Dictionary<string, TorritroStateComponentRestore> attributes)
        {
            attributes = m_torritroStateComponentRestores;
        }
        #endregion // getters

        /// <summary>
        /// Empties every typed map and the component map together, so nothing from a previous read
        /// is left behind.
        /// </summary>
        internal void ClearAttributes()
        {
            m_torritroInt32Attributes.Clear();
            m_torritroFloatAttributes.Clear();
            m_torritroDoubleAttributes.Clear();
            m_torritroBoolAttributes.Clear();
            m_torritroVector3Attributes.Clear();
            m_torritroQuaternionAttributes.Clear();
            m_torritroStringAttributes.Clear();
            m_torritroStateComponentRestores.Clear();
        }

        internal void AddAttribute(string name, int value)
        {
            // Dictionary.Add throws on a duplicate name, so each name may appear once per type per
            // fill.
            m_torritroInt32Attributes.Add(name, value);
        }

        internal void AddAttribute(string name, float value)
        {
            m_torritroFloatAttributes.Add(name, value);
        }

        internal void AddAttribute(string name, double value)
        {
            m_torritroDoubleAttributes.Add(name, value);
        }

        internal void AddAttribute(string name, bool value)
        {
            m_torritroBoolAttributes.Add(name, value);
        }

        internal void AddAttribute(string name, Vector3 value)
        {
            m_torritroVector3Attributes.Add(name, value);
        }

        internal void AddAttribute(string name, Quaternion value)
        {
            // Duplicate names throw here as well; the same name may still exist in another typed
            // map.
            m_torritroQuaternionAttributes.Add(name, value);
        }

        internal void AddAttribute(string name, string value)
        {
            m_torritroStringAttributes.Add(name, value);
        }

        internal void AddComponent(string name, TorritroStateComponentRestore torritroStateComponentRestore)
        {
            // A duplicate component name throws.
            m_torritroStateComponentRestores.Add(name, torritroStateComponentRestore);
        }
    }

    /// <summary>   Torritro state component. </summary>
    public class TorritroStateComponent
    {
        /// <summary>
        /// Starting capacity handed to the attribute set.
        /// </summary>
        private const int INITIAL_KEY_VALUES_MAX = 8;
        internal TorritroAttributesSet m_torritroAttributesSet;
        string m_compName;
        string m_parentObjectType;

        #region getters

        /// <summary>   Gets the parent object that has this component. </summary>
        ///
        /// <value> The parent object. </value>
        public string ParentObject
        {
            get
            {
                return m_parentObjectType;
            }
        }

        /// <summary>   Gets the name. </summary>
        ///
        /// <value> The name. </value>
        public string Name
        {
            get { return m_compName; }
        }
        #endregion // getters

        /// <summary>
        /// The parentObjectId argument is not kept.
        /// </summary>
        internal TorritroStateComponent(string componentName, string parentObjectType, uint parentObjectId)
        {
            m_compName = componentName;
            m_parentObjectType = parentObjectType;
            m_torritroAttributesSet = new TorritroAttributesSet(INITIAL_KEY_VALUES_MAX);
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, int value)
        {
            // Add throws on a duplicate name, so setting the same int attribute twice fails
            // instead of overwriting.
            m_torritroAttributesSet.m_intAttributes.Add(name, value);
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, float value)
        {
            m_torritroAttributesSet.m_floatAttributes.Add(name, value);
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, double value)
        {
            m_torritroAttributesSet.m_doubleAttributes.Add(name, value);
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, bool value)
        {
            m_torritroAttributesSet.m_boolAttributes.Add(name, value);
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, Vector3 value)
        {
            // Vectors are stored as FixedVector3 copies.
            m_torritroAttributesSet.m_vector3Attributes.Add(name, new FixedVector3(value));
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, Quaternion value)
        {
            // Quaternions are kept in the four-component map as FixedVector4, and are read back by
            // TryGetAttribute as Vector4 data.
            m_torritroAttributesSet.m_vector4Attributes.Add(name, new FixedVector4(value));
        }

        /// <summary>   Sets an attribute. </summary>
        ///
        /// <param name="name">     The name. </param>
        /// <param name="value">    The value. </param>
        public void SetAttribute(string name, string value)
        {
            // A duplicate string name throws, as in the other setters.
            m_torritroAttributesSet.m_stringAttributes.Add(name, value);
        }
    }

    /// <summary>   Torritro state component restore. </summary>
    public class TorritroStateComponentRestore : TorritroAttributesCollection
    {
        uint m_objectId;
        string m_compName;
        string m_parentObjectType;

        #region getters

        /// <summary>   Gets the parent object that has this component. </summary>
        ///
        /// <value> The parent object. </value>
        public string ParentObject
        {
            get
            {
                return m_parentObjectType;
            }
        }

        /// <summary>   Gets the name. </summary>
        ///
        /// <value> The name. </value>
        public string Name
        {
            get { return m_compName; }
        }
        #endregion // getters

        /// <summary>
        /// The object id and component name select the context in the shared reader on every
        /// lookup.
        /// </summary>
        internal TorritroStateComponentRestore(string componentName, string parentObjectType, uint objectId)
        {
            m_compName = componentName;
            m_parentObjectType = parentObjectType;
            m_objectId = objectId;
        }

        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out int value)
        {
            // The value stays default whenever the method returns false.
            value = default;

            // The shared reader serves all components, so the context is selected again on every
            // call before any lookup.
            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            // The type check means an attribute stored under another type returns false instead of
            // being converted.
            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Int32))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }

        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out float value)
        {
            value = default;

            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Float))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }

        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out double value)
        {
            value = default;

            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Double))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }


        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out bool value)
        {
            value = default;

            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Bool))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }

        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out string value)
        {
            value = default;

            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.String))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }

        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out Vector3 value)
        {
            value = default;

            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Vec3Float))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }

        /// <summary>   Gets an attribute. </summary>
        ///
        /// <param name="name">             The name. </param>
        /// <param name="value">            [out] The value. </param>
        ///
        /// <returns>   True if any value is available, false otherwise. </returns>
        public bool TryGetAttribute(string name, out Quaternion value)
        {
            value = default;

            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            // Quaternions are stored as Vector4, so that is the type checked here.
            if (!TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Vec4Float))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.GetAttribute(name, out value);
        }

        /// <summary>   Checks if the attribute exists and returns its type. </summary>
        ///
        /// <param name="name">                 The name. </param>
        ///
        /// <param name="typeOfAttribute">      [out] The type of attribute. </param>
        ///
        /// <returns>   True if it exists, false if not. </returns>
        public bool IsAttributeExists(string name, out TorritroDataType typeOfAttribute)
        {
            typeOfAttribute = default;

            // The context is selected first, so this answers for this object and component.
            if (!TorritroDataReader_GetObjects.SetCurrentObjectAndComponentContext(m_objectId, m_compName))
            {
                return false;
            }

            return TorritroDataReader_GetObjects.IsAttributeExists(name, out typeOfAttribute);
        }
    }
}
