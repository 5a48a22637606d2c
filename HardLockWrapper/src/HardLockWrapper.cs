/*
 * Owns one native HardLockSystem block. The constructor allocates 1272 bytes and runs the native
 * constructor, and ReleaseHardLock destructs and frees the block when Dispose is called. check and
 * logout pass the pointer to native calls, while the trial and expiry queries read fields straight
 * from the block at fixed byte offsets. Every member needs a live block, so calls must come before
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace DalsaNo
{
    public class HardLockWrapper : IDisposable
    {
        private unsafe HardLockSystem* hardLock;

        // Constructors
        public unsafe HardLockWrapper()
        {
            // The same 1272-byte size is passed to delete in both cleanup paths, so all three
            // values must stay equal.
            HardLockSystem* allocated = (HardLockSystem*)NativeMethods.@new(1272u);
            bool constructed = false;
            HardLockSystem* created;
            try
            {
                if (allocated != null)
                {
                    created = NativeMethods.HardLockSystemConstruct(allocated);
                }
                else
                {
                    created = null;
                }
                constructed = true;
            }
            finally
            {
                // constructed stays false only if the native constructor throws; the raw
                // allocation is then freed and the exception propagates.
                if (!constructed)
                {
                    NativeMethods.delete(allocated, 1272u);
                }
            }
            hardLock = created;
        }

        // Methods
        public unsafe int check()
        {
            return NativeMethods.HASPcheck(hardLock);
        }

        private unsafe void ReleaseHardLock()
        {
            if (hardLock != null)
            {
                NativeMethods.HardLockSystemDestruct(hardLock);
                NativeMethods.delete(hardLock, 1272u);
                // Nulling the field makes a second Dispose a no-op.
                hardLock = null;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseHardLock();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe int GetDaysToLicenseExpiration()
        {
            return *(int*)((byte*)hardLock + 1268);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTrialLicense()
        {
            return *((byte*)hardLock + 1266) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTrialLicenseExpired()
        {
            return *((byte*)hardLock + 1267) != 0;
        }

        public unsafe void logout()
        {
            NativeMethods.HASPlogout(hardLock);
        }

        public unsafe string getStatusMessageFromCode(int code)
        {
            // A nonzero int at offset 280 selects the HASP message text; zero selects Hardlock.
            bool isHasp = *(int*)((byte*)hardLock + 280) != 0;
            if (isHasp)
            {
                return "(HASP) " + new string(NativeMethods.GetHaspStatusMessage(hardLock, code));
            }
            return "(Hardlock) " + new string(NativeMethods.GetHardlockStatusMessage(hardLock, code));
        }
    }
}
