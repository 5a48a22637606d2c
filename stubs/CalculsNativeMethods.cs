/*
 * Stand-in for the native solver that CalculsWrapper drives; the real one is a native library that
 * can't be had here, and its equations are not rebuilt. It allocates and frees the 8-byte block,
 * keeps the network that CalculsDLLSetNetwork is given, and offers the Identify, Build and Resolve
 * entry points. Each answers its out-of-bounds code when a linker names a module index past the
 * modules it was given, and otherwise 0; it writes nothing back into the rows, since it computes
 * nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace EmsCalc
{
    // The solver's network kinds; the wrapper passes any int through unchecked.
    public enum NETWORK { }
}

namespace DalsaNo
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct CalculsDLL
    {
        public EmsCalc.NETWORK network;
    }

    public static unsafe class CalculsNativeMethods
    {
        public static void* @new(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        public static void delete(void* block, uint size)
        {
            Marshal.FreeHGlobal((IntPtr)block);
        }

        public static CalculsDLL* CalculsDLLConstruct(CalculsDLL* calculs)
        {
            *calculs = default(CalculsDLL);
            return calculs;
        }

        public static void CalculsDLLDestruct(CalculsDLL* calculs)
        {
        }

        public static void CalculsDLLSetNetwork(CalculsDLL* calculs, EmsCalc.NETWORK network)
        {
            calculs->network = network;
        }

        public static int Identify(CalculsDLL* calculs, int** linkers, int* linkerSizes, int nbLinkers, double** modules, int* moduleSizes, int nbModules, int* measured, int nbMeasured)
        {
            return CheckModuleIndexes(linkers, linkerSizes, nbLinkers, nbModules, -65344);
        }

        public static int Build(CalculsDLL* calculs, int** linkers, int* linkerSizes, int nbLinkers, double** modules, int* moduleSizes, int nbModules, int* measured, int nbMeasured)
        {
            return CheckModuleIndexes(linkers, linkerSizes, nbLinkers, nbModules, -65345);
        }

        public static int Resolve(CalculsDLL* calculs, int** linkers, int* linkerSizes, int nbLinkers, double** modules, int* moduleSizes, int nbModules, float** values, int* valueSizes, int nbValues, int* measured, int nbMeasured)
        {
            return CheckModuleIndexes(linkers, linkerSizes, nbLinkers, nbModules, -65346);
        }

        // A linker row joins (module, terminal) pairs, so its even positions are module indexes.
        private static int CheckModuleIndexes(int** linkers, int* linkerSizes, int nbLinkers, int nbModules, int outOfBounds)
        {
            for (int i = 0; i < nbLinkers; i++)
            {
                for (int j = 0; j < linkerSizes[i]; j += 2)
                {
                    if (linkers[i][j] >= nbModules)
                        return outOfBounds;
                }
            }
            return 0;
        }
    }
}
