/*
 * Wraps one natively allocated 8-byte CalculsDLL block. The constructor allocates it and passes it
 * to Module1.dq. SetNetwork passes it with a network value to Module1.ds. Dispose passes it to
 * Module1.dr and then frees it. The status-code lookup and the capacity limits are static, so they
 * need no instance.
 */
using System;
using System.Runtime.InteropServices;

namespace DalsaNo
{
    public class CalculsWrapper : IDisposable
    {
        public static int NB_CONNECTION_MAX;
        public static int NB_MODULE_MAX;
        public static int NB_ACQ_VALUES;

        /// <summary>
        /// The wrapper owns this pointer. It is null if allocation returned null, and again after
        /// ReleaseCalculs.
        /// </summary>
        unsafe private CalculsDLL* calculs;

        public unsafe CalculsWrapper()
        {
            CalculsDLL* allocated = (CalculsDLL*)Module1.@new(8u);
            // Becomes true only if Module1.dq returns without throwing, so the finally block frees
            // the raw block just in that case and the exception still propagates.
            bool constructed = false;
            CalculsDLL* created;
            try
            {
                // If allocation gave null, dq is skipped and the field stays null.
                created = allocated != null ? Module1.dq(allocated) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(allocated, 8u);
                }
            }
            calculs = created;
        }

        private unsafe void ReleaseCalculs()
        {
            var calculs = this.calculs;
            if (calculs != null)
            {
                Module1.dr(calculs);
                Module1.delete(calculs, 8u);
                // Clearing the field makes a repeated Dispose a no-op, so the block is never freed
                // twice.
                this.calculs = null;
            }
        }

        public unsafe void SetNetwork(int network)
        {
            // The int is cast unchecked, so values outside the enum pass through unchanged.
            Module1.ds(calculs, (EmsCalc.NETWORK)network);

        }

        public static string GetErrorFromStatusCode(int statusCode)
        {
            // Any unlisted code, including 0, falls to "Unknown".
            switch (statusCode)
            {
                case  -65312:
                    return "Build_System";
                case -65344:
                    return "Array out of bounds in \"Identify\"";
                case -65345:
                    return "Array out of bounds in \"Build\"";
                case -65346:
                    return "Array out of bounds in \"Resolve\"";
                case -65328:
                    return "Resolve";
                case -65296:
                    return "Identify";
                case 1:
                    return "ALLOCATION_FAIL: Not enough memory.";
                case 2:
                    return "BIG_MATRIX: Too many variables in the matrix.";
                default:
                    return "Unknown";
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Dispose(false) releases nothing; only the public Dispose frees the native block.
            if (disposing)
            {
                this.ReleaseCalculs();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, before the type is first used.
        /// </summary>
        static CalculsWrapper()
        {
            NB_ACQ_VALUES = 13;
            NB_MODULE_MAX = 20;
            NB_CONNECTION_MAX = 100;
        }
    }
}
