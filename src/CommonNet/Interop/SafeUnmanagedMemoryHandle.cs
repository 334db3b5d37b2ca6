/*
 * Owns a pointer to unmanaged memory and frees it with Marshal.FreeHGlobal when the SafeHandle is
 * released; the base class treats zero and minus one as invalid handle values.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CommonNet.Interop {
    [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
    internal sealed class SafeUnmanagedMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid {
        public SafeUnmanagedMemoryHandle()
            : base(true) {
        }

        /// <summary>
        /// With ownsHandle false the runtime never calls ReleaseHandle, so freeing the wrapped
        /// memory stays the caller's job.
        /// </summary>
        public SafeUnmanagedMemoryHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle) {
            SetHandle(preexistingHandle);
        }

        override protected bool ReleaseHandle() {
            if (handle != IntPtr.Zero) {
                Marshal.FreeHGlobal(handle);
                handle = IntPtr.Zero;
                return true;
            }

            return false;
        }

    }
}
