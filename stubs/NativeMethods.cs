/*
 * Stand-in for the hardware licence key's runtime behind HardLockWrapper; the key is a device that
 * can't be had here. No key is ever present: HASPcheck always answers KeyNotFound, and the trial,
 * expired and days fields stay 0. Construct clears the 1272-byte block and marks it as HASP (the int
 * at byte 280). The message calls write a null-terminated text for the code they are given into the
 * block's first bytes and return it.
 */
using System;
using System.Runtime.InteropServices;

namespace DalsaNo
{
    [StructLayout(LayoutKind.Sequential, Size = 1272)]
    public unsafe struct HardLockSystem
    {
        public fixed sbyte message[280];
        public int isHasp;
    }

    public static unsafe class NativeMethods
    {
        public const int KeyNotFound = 1;

        public static void* @new(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        public static void delete(void* block, uint size)
        {
            Marshal.FreeHGlobal((IntPtr)block);
        }

        public static HardLockSystem* HardLockSystemConstruct(HardLockSystem* hardLock)
        {
            *hardLock = default(HardLockSystem);
            hardLock->isHasp = 1;
            return hardLock;
        }

        public static void HardLockSystemDestruct(HardLockSystem* hardLock)
        {
        }

        public static int HASPcheck(HardLockSystem* hardLock)
        {
            return KeyNotFound;
        }

        public static void HASPlogout(HardLockSystem* hardLock)
        {
        }

        public static sbyte* GetHaspStatusMessage(HardLockSystem* hardLock, int code)
        {
            return WriteMessage(hardLock, code);
        }

        public static sbyte* GetHardlockStatusMessage(HardLockSystem* hardLock, int code)
        {
            return WriteMessage(hardLock, code);
        }

        private static sbyte* WriteMessage(HardLockSystem* hardLock, int code)
        {
            string text = (code == KeyNotFound) ? "Key not found" : "Status " + code;
            for (int i = 0; i < text.Length; i++)
                hardLock->message[i] = (sbyte)text[i];
            hardLock->message[text.Length] = 0;
            return hardLock->message;
        }
    }
}
