/*
 * Wraps one natively allocated 8-byte CalculsDLL block. The constructor allocates it and passes it
 * to CalculsNativeMethods.CalculsDLLConstruct. SetNetwork passes it with a network value to
 * CalculsNativeMethods.CalculsDLLSetNetwork. Dispose passes it to
 * CalculsNativeMethods.CalculsDLLDestruct and then frees it. The status-code lookup and the
 * capacity limits are static, so they need no instance.
 * IdentifyAndBuild and Resolve pin the callers' rows and pass them with the block to
 * CalculsNativeMethods' Identify, Build and Resolve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
            CalculsDLL* allocated = (CalculsDLL*)CalculsNativeMethods.@new(8u);
            // Becomes true only if CalculsNativeMethods.CalculsDLLConstruct returns without
            // throwing, so the finally block frees the raw block just in that case and the
            // exception still propagates.
            bool constructed = false;
            CalculsDLL* created;
            try
            {
                // If allocation gave null, CalculsDLLConstruct is skipped and the field stays null.
                created = allocated != null ? CalculsNativeMethods.CalculsDLLConstruct(allocated) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    CalculsNativeMethods.delete(allocated, 8u);
                }
            }
            calculs = created;
        }

        private unsafe void ReleaseCalculs()
        {
            if (calculs != null)
            {
                CalculsNativeMethods.CalculsDLLDestruct(calculs);
                CalculsNativeMethods.delete(calculs, 8u);
                // Clearing the field makes a repeated Dispose a no-op, so the block is never freed
                // twice.
                calculs = null;
            }
        }

        public unsafe void SetNetwork(int network)
        {
            // The int is cast unchecked, so values outside the enum pass through unchanged.
            CalculsNativeMethods.CalculsDLLSetNetwork(calculs, (EmsCalc.NETWORK)network);

        }

        // ~~~~~~~~~~~~~~~~~~ SOLVER CALLS ~~~~~~~~~~~~~~~~

        /// <summary>
        /// Runs Identify, then Build only if Identify answered 0, and returns the first non-zero
        /// code.
        /// </summary>
        public unsafe WrapperStatus IdentifyAndBuild(List<int[]> codesLinkers, List<double[]> parametersModules, int[] codesLinkersWithMeasuredVLTG)
        {
            int nbMeasured = Math.Min(codesLinkersWithMeasuredVLTG.Length, NB_CONNECTION_MAX);
            using (PinnedRows linkers = new PinnedRows(codesLinkers, NB_CONNECTION_MAX))
            using (PinnedRows modules = new PinnedRows(parametersModules, NB_MODULE_MAX))
            {
                fixed (IntPtr* l = linkers.Rows, m = modules.Rows)
                fixed (int* ls = linkers.Sizes, ms = modules.Sizes, mv = codesLinkersWithMeasuredVLTG)
                {
                    int code = CalculsNativeMethods.Identify(calculs, (int**)l, ls, linkers.Sizes.Length, (double**)m, ms, modules.Sizes.Length, mv, nbMeasured);
                    if (code == 0)
                        code = CalculsNativeMethods.Build(calculs, (int**)l, ls, linkers.Sizes.Length, (double**)m, ms, modules.Sizes.Length, mv, nbMeasured);
                    return new WrapperStatus(code);
                }
            }
        }

        /// <summary>
        /// The solver writes its results straight into the rows of parametersModules and
        /// internalValues, which stay pinned for the call.
        /// </summary>
        public unsafe WrapperStatus Resolve(List<int[]> codesLinkers, List<double[]> parametersModules, List<float[]> internalValues, int[] codesLinkersWithMeasuredVLTG)
        {
            int nbMeasured = Math.Min(codesLinkersWithMeasuredVLTG.Length, NB_CONNECTION_MAX);
            using (PinnedRows linkers = new PinnedRows(codesLinkers, NB_CONNECTION_MAX))
            using (PinnedRows modules = new PinnedRows(parametersModules, NB_MODULE_MAX))
            using (PinnedRows values = new PinnedRows(internalValues, NB_ACQ_VALUES))
            {
                fixed (IntPtr* l = linkers.Rows, m = modules.Rows, v = values.Rows)
                fixed (int* ls = linkers.Sizes, ms = modules.Sizes, vs = values.Sizes, mv = codesLinkersWithMeasuredVLTG)
                {
                    return new WrapperStatus(CalculsNativeMethods.Resolve(calculs, (int**)l, ls, linkers.Sizes.Length, (double**)m, ms, modules.Sizes.Length, (float**)v, vs, values.Sizes.Length, mv, nbMeasured));
                }
            }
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

        /// <summary>
        /// Pins at most max rows of a list, with a table of their addresses and one of their
        /// lengths, so that the native calls read and write the callers' arrays in place.
        /// </summary>
        private sealed class PinnedRows : IDisposable
        {
            public readonly IntPtr[] Rows;
            public readonly int[] Sizes;
            private readonly GCHandle[] handles;

            public PinnedRows(IList rows, int max)
            {
                int count = Math.Min(rows.Count, max);
                Rows = new IntPtr[count];
                Sizes = new int[count];
                handles = new GCHandle[count];
                for (int i = 0; i < count; i++)
                {
                    Array row = (Array)rows[i];
                    handles[i] = GCHandle.Alloc(row, GCHandleType.Pinned);
                    Rows[i] = handles[i].AddrOfPinnedObject();
                    Sizes[i] = row.Length;
                }
            }

            public void Dispose()
            {
                foreach (GCHandle handle in handles)
                {
                    handle.Free();
                }
            }
        }
    }
}
