/*
 * Read-side view of one recorded object, identified by id and type, whose attributes are queried
 * through the static TorritroDataReader_GetObjects. Each attribute read takes three steps: it
 * selects this object's id as the reader's current object, checks that an attribute of that name
 * exists with the expected data type, then reads it. The context is set again on every call, so
 * reads on different restore objects can be interleaved. Component restores are cached by name in
 * a collection inherited from TorritroAttributesCollection.
 */
using UnityEngine;

namespace DrareRix
{
    /// <summary>
    /// Read-side counterpart of TorritroStateObject: attributes are read from the data reader on
    /// demand, not cached here.
    /// </summary>
    public class TorritroStateObjectRestore : TorritroAttributesCollection, System.IDisposable
    {
        public uint ObjectId { get { return m_objectId; } }
        public string ObjectType { get { return m_objectType; } }

        uint m_objectId;
        string m_objectType;

        internal TorritroStateObjectRestore(uint objectId, string objectType)
        {
            m_objectId = objectId;
            m_objectType = objectType;
        }

        /// <summary>
        /// Internal entry point that discards the returned result; an existing name yields the
        /// cached component.
        /// </summary>
        internal void AddComponent(string name, out TorritroStateComponentRestore torritroStateComponentRestore) => CreateOrGetStateComponent(name, out torritroStateComponentRestore);

        /// <summary>
        /// Follows the same get-or-create rule as the write side. A blank name throws, and a known
        /// name logs a warning and returns the cached instance with Success. A new name builds a
        /// component with this object's type and id.
        /// </summary>
        public TorritroResult CreateOrGetStateComponent(string componentName, out TorritroStateComponentRestore torritroStateComponentRestore)
        {
            ValidateStringOrThrow(componentName);

            if (m_torritroStateComponentRestores.TryGetValue(componentName, out torritroStateComponentRestore))
            {
                Internal.TorritroLogManager.LogWarning("The TorritroStateComponentRestore " + componentName + " already exists. Returning it.");
                return TorritroResult.Success;
            }

            torritroStateComponentRestore = new TorritroStateComponentRestore(componentName, m_objectType, m_objectId);
            m_torritroStateComponentRestores.Add(componentName, torritroStateComponentRestore);

            return TorritroResult.Success;
        }

        /// <summary>
        /// The out value is set before the checks, so every early return leaves it at 0. For
        /// example, if "score" was recorded as a float, the Int32 existence check fails and the
        /// method returns false with value 0. It returns true only when all three reader steps
        /// succeed.
        /// </summary>
        public bool TryGetAttribute(string name, out int value)
        {
            value = 0;
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Int32))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }
        public bool TryGetAttribute(string name, out float value)
        {
            value = 0f;
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Float))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }
        public bool TryGetAttribute(string name, out double value)
        {
            value = 0.0;
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Double))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }
        public bool TryGetAttribute(string name, out bool value)
        {
            value = false;
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Bool))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }
        public bool TryGetAttribute(string name, out string value)
        {
            value = null;
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.String))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }
        /// <summary>
        /// Vector3 reads require the Vec3Float data type.
        /// </summary>
        public bool TryGetAttribute(string name, out Vector3 value)
        {
            value = new Vector3();
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Vec3Float))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }
        /// <summary>
        /// Quaternion reads require Vec4Float, matching the FixedVector4 the write side stores for
        /// Quaternion values.
        /// </summary>
        public bool TryGetAttribute(string name, out Quaternion value)
        {
            value = new Quaternion();
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, TorritroDataType.Vec4Float))
                return false;
            if (!Internal.TorritroDataReader_GetObjects.GetAttribute(name, out value))
                return false;
            return true;
        }

        /// <summary>
        /// Like TryGetAttribute, this first points the shared reader at this object's id, so it
        /// answers for this object.
        /// </summary>
        public bool IsAttributeExists(string name, out TorritroDataType torritroDataTypeOfAttribute)
        {
            // Returns false with the type left at its default when the id cannot be selected;
            // otherwise it returns the reader's own answer and type.
            torritroDataTypeOfAttribute = default;
            if (!Internal.TorritroDataReader_GetObjects.SetCurrentObjectContext(m_objectId))
                return false;
            return Internal.TorritroDataReader_GetObjects.IsAttributeExists(name, out torritroDataTypeOfAttribute);
        }

        private void ValidateStringOrThrow(string componentName)
        {
            if (string.IsNullOrWhiteSpace(componentName))
            {
                throw new System.ArgumentNullException("componentName must not be empty!");
            }
        }

        #region Dispose
        private bool disposedValue;
        /// <summary>
        /// The flag limits ClearAttributes to the first call made with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ClearAttributes();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so Dispose is reached only through IDisposable or a using
        /// block.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }
        #endregion Dispose
    }
}
