/*
 * Holds a handle number, its UUID, its size and its allowed operations.
 */
using System;
namespace BLE.HI
{
    public class PlatformHandle
    {
        public int Handle
        {
            get;
            internal set;
        }
        public System.Guid UUID
        {
            get;
            internal set;
        }
        public int Size
        {
            get;
            internal set;
        }
        public PlatformHandleOperation Operations
        {
            get;
            internal set;
        }

        /// <summary>
        /// The constructor and all the setters are internal, so code outside this assembly can only
        /// read a handle's values and cannot create or change one.
        /// </summary>
        internal PlatformHandle(int handle, System.Guid uuid, int size, PlatformHandleOperation operations)
        {
            Handle = handle;
            UUID = uuid;
            Size = size;
            Operations = operations;
        }
    }
}
