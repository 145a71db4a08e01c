using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{

    /// <summary>
    /// Keeps every GCHandle handed to native code so it stays alive until RetrieveGenericFromIntPtr
    /// or DisposeUnfreedHandles frees it. This state is static and shared by all callers.
    /// </summary>
    internal static class TorritroInternalHelpers
    {
        /// <summary>
        /// The capacity of 100 is only a starting size. The list grows past it as needed.
        /// </summary>
        private static readonly List<GCHandle> MemoryHandles = new List<GCHandle>(100);

        #region Helpers to manage memory
        /// <summary>
        /// Throws for null references and for null Nullable&lt;T&gt;. A value type that is not
        /// nullable is never null, so it always passes.
        /// </summary>
        public static void ValidateObjectNotNullOrThrow<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj must not be null!");
            }
        }

        /// <summary>
        /// Gets the intPtr of a generic and makes sure it's not null.
        /// </summary>
        /// <returns>Returns the intPtr if success.</returns>
        /// <typeparam name="T">The generic to pin memory to.</typeparam>
        /// <param name="clientData">The object to get the reference to.</param>
        public unsafe static IntPtr ConvertTToIntPtr<T>(T clientData)
            where T : unmanaged
        {
            // If clientData is we can not proceed!
            GCHandle memHandle = GCHandle.Alloc(clientData, GCHandleType.Pinned);
            MemoryHandles.Add(memHandle);
            IntPtr intPtr = memHandle.AddrOfPinnedObject();//pin memory here
            // The address of pinned data is never zero, so this branch does not run for any
            // argument.
            if (intPtr == IntPtr.Zero)
            {
                throw new ArgumentNullException("ClientData can not be empty! Use the override method if you do not need clientData");
            }
            return intPtr;
        }

        /// <summary>
        /// Pins the memory from a generic clientData to be sent to native code as an IntPtr
        /// </summary>
        /// <param name="clientData">The object to get the reference to.</param>
        /// <param name="intPtr"></param>
        public static void StoreGenericAsIntPtr<T>(T clientData, out IntPtr intPtr)
        {
            // A null object cannot be sent, because the native side would get no handle that can
            // be turned back into an object.
            ValidateObjectNotNullOrThrow(clientData);

            // Set before the try so the out parameter is assigned even if GCHandle.Alloc throws.
            intPtr = IntPtr.Zero;

            try
            {
                // get handle by allocating this string with the garbage collector
                GCHandle memHandle = GCHandle.Alloc(clientData, GCHandleType.Normal);
                // transform the handle into an IntPtr so it can be exchanged with C++
                intPtr = GCHandle.ToIntPtr(memHandle);
                // store the handle, so it does not get garbage collected while used by C++
                MemoryHandles.Add(memHandle);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Turns an IntPtr into a generic object. This object has to be of the same time as when the IntPtr was stored.
        /// </summary>
        /// <typeparam name="T">The  clientData generic type</typeparam>
        /// <param name="intPtr">The opaque clientData integer pointer from the language wrapper</param>
        /// <returns>Returns the generic object stored when calling StoreGenericAsIntPtr</returns>
        public static T RetrieveGenericFromIntPtr<T>(IntPtr intPtr)
        {
            // A zero pointer means no clientData was stored, or the handle was already retrieved
            // and freed.
            if (intPtr == IntPtr.Zero)
            {
                throw new ArgumentNullException("No clientData supplied or you've already pulled the supplied ClientData. No reference to it in Torritro.");
            }

            // get the handle object
            GCHandle memHandle = GCHandle.FromIntPtr(intPtr);

            // try to cast it to the generic
            T torritroClientData;
            try
            {
                // The handle is freed only after the cast succeeds. If T is wrong, the handle
                // stays allocated and listed.
                torritroClientData = (T)memHandle.Target;

                // free the handle - object is no longer accessed by unmanaged code either & free all memory
                MemoryHandles.Remove(memHandle);
                // After Free the same IntPtr must not be passed back in again. Each stored pointer
                // can be retrieved only once.
                memHandle.Free();
            }
            catch (InvalidCastException)
            {
                throw new InvalidCastException(string.Format("The clientData passed can not be cast to {0}",typeof(T)));
            }
            catch
            {
                throw;
            }

            return torritroClientData;
        }

        /// <summary>
        /// Frees up all currently unfreed handles
        /// </summary>
        public static void DisposeUnfreedHandles()
        {
            // Frees each allocated handle first and then removes it from the list. Entries that
            // were already freed are removed as well.
            try
            {
                int count = MemoryHandles.Count;

                // Collects the entries in a separate list so that MemoryHandles is not changed
                // while it is being indexed.
                List<GCHandle> handlesToDelete = new List<GCHandle>(count);
                for (int i = 0; i < count; i++)
                {
                    if (MemoryHandles[i].IsAllocated)
                    {
                        MemoryHandles[i].Free();
                    }

                    handlesToDelete.Add(MemoryHandles[i]);
                }

                // remove the handles that have been freed up.  Can't do this in the above for loop, since
                // that will invalidate loop iterator which can cause very nice native crads
                int numHandlesToDelete = handlesToDelete.Count;
                for (int i = 0; i < numHandlesToDelete; i++)
                {
                    MemoryHandles.Remove(handlesToDelete[i]);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true for an empty list. Entries already freed through a copy of the handle can
        /// still report IsAllocated.
        /// </summary>
        public static bool CheckAllMemoryHandlesFreed()
        {
            for (int i = 0; i < MemoryHandles.Count; i++)
            {
                if (MemoryHandles[i].IsAllocated)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion Memhandlers
    }
}
