/*
 * Write-side record of one game object, identified by type and id. The constructor subscribes
 * ReportState to TorritroManager.ReportTorritroStateObjects, so each time that event is raised the
 * object passes itself to TorritroDataWriter.ReportObject. DestroyStateObject, which Dispose also
 * runs, removes that subscription, clears the cached components and removes the object from the
 * writer by id.
 */
using DrareRix.Internal;
using UnityEngine;

namespace DrareRix
{
    public class TorritroStateObject : System.IDisposable
    {
        public string ObjectType { get { return m_objectType; } }
        public uint ObjectId { get { return m_objectId; } }
        public string[] GamePlayerIds { get { return m_gamePlayerIds; } }

        internal TorritroAttributesSet m_torritroAttributesSet;
        internal System.Collections.Generic.Dictionary<string, TorritroStateComponent> m_torritroStateComponents
            = new System.Collections.Generic.Dictionary<string, TorritroStateComponent>();

        string m_objectType;
        uint m_objectId;
        string[] m_gamePlayerIds;

        internal TorritroStateObject(string objectType, uint objectId)
        {
            m_objectType = objectType;
            m_objectId = objectId;

            m_torritroAttributesSet = new TorritroAttributesSet(128);
            // Until DestroyStateObject runs, the event holds a delegate to this object, so it
            // keeps reporting even after the caller drops its reference.
            TorritroManager.ReportTorritroStateObjects += ReportState;
        }

        public TorritroResult DestroyStateObject()
        {
            m_torritroStateComponents.Clear();
            TorritroManager.ReportTorritroStateObjects -= ReportState;
            return TorritroDataWriter.RemoveObject(ObjectId);
        }

        public TorritroResult CreateOrGetStateComponent(string componentName, out TorritroStateComponent torritroStateComponent)
        {
            ValidateStringOrThrow(componentName);

            // A repeated name returns the existing component with a warning and still gives
            // Success, so two calls with the same name yield the same instance.
            if(m_torritroStateComponents.TryGetValue(componentName, out torritroStateComponent))
            {
                TorritroLogManager.LogWarning("The TorritroStateComponent " + componentName + " already exists. Returning it.");
                return TorritroResult.Success;
            }

            // Each new component carries this object's type and id.
            torritroStateComponent = new TorritroStateComponent(componentName, m_objectType, m_objectId);
            m_torritroStateComponents.Add(componentName, torritroStateComponent);

            return TorritroResult.Success;
        }

        /// <summary>
        /// Each overload adds to the set's collection for its own value type. Vector3 values are
        /// wrapped as FixedVector3 and Quaternion values as FixedVector4.
        /// </summary>
        public void SetAttribute(string name, int value) => m_torritroAttributesSet.m_intAttributes.Add(name, value);
        public void SetAttribute(string name, float value) => m_torritroAttributesSet.m_floatAttributes.Add(name, value);
        public void SetAttribute(string name, double value) => m_torritroAttributesSet.m_doubleAttributes.Add(name, value);
        public void SetAttribute(string name, bool value) => m_torritroAttributesSet.m_boolAttributes.Add(name, value);
        public void SetAttribute(string name, Vector3 value) => m_torritroAttributesSet.m_vector3Attributes.Add(name, new FixedVector3(value));
        public void SetAttribute(string name, Quaternion value) => m_torritroAttributesSet.m_vector4Attributes.Add(name, new FixedVector4(value));
        public void SetAttribute(string name, string value) => m_torritroAttributesSet.m_stringAttributes.Add(name, value);

        public bool BindPlayer(string playerId)
        {
            bool bound = TorritroDataWriter.SetPlayerBinding(this, playerId);
            if (bound)
            {
                // The array grows only when the writer accepts the binding. Starting from null,
                // the first bind sizes it to 1 and stores the id at index 0; a second bind makes
                // it length 2 with the new id at index 1.
                int count = m_gamePlayerIds?.Length ?? 0;
                System.Array.Resize(ref m_gamePlayerIds, count + 1);
                m_gamePlayerIds[count] = playerId;
            }
            return bound;
        }

        private void ValidateStringOrThrow(string componentName)
        {
            if (string.IsNullOrWhiteSpace(componentName))
            {
                throw new System.ArgumentNullException("componentName must not be empty!");
            }
        }

        private void ReportState()
        {
            TorritroDataWriter.ReportObject(this);
        }

        #region Dispose
        private bool disposedValue;
        /// <summary>
        /// Calls DestroyStateObject whether or not disposing is true; the flag limits this to the
        /// first call. Dispose is an explicit interface member, so callers reach it through
        /// IDisposable or a using block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                DestroyStateObject();

                disposedValue = true;
            }
        }

        void System.IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }
        #endregion Dispose
    }
}
