/*
 * Drives the two native wrappers directly, each freed by its using block.
 */
using System.Collections.Generic;
using DalsaNo;
using Xunit;

public class WrapperTests
{
    [Fact]
    public void SolverRunsASmallNetworkAndAnswersOutOfBoundsLinkers()
    {
        using (CalculsWrapper calculs = new CalculsWrapper())
        {
            calculs.SetNetwork(2);
            List<int[]> linkers = new List<int[]> { new int[] { 0, 1, 1, 0 } };
            List<double[]> modules = new List<double[]> { new double[] { 120, 60 }, new double[] { 5 } };
            List<float[]> values = new List<float[]> { new float[4], new float[4] };
            int[] measured = new int[] { 0 };

            Assert.Equal(0, calculs.IdentifyAndBuild(linkers, modules, measured).GetCode());
            Assert.Equal(0, calculs.Resolve(linkers, modules, values, measured).GetCode());
            // Resolve leaves the module rows as they were passed.
            Assert.Equal(new double[] { 120, 60 }, modules[0]);
            Assert.Equal(4, values[1].Length);

            // The new row's even positions name modules 1 and 2. With two modules, index 2 is out
            // of range, so Identify answers -65344 and Resolve -65346.
            linkers.Add(new int[] { 1, 0, 2, 0 });
            WrapperStatus status = calculs.IdentifyAndBuild(linkers, modules, measured);
            Assert.Equal(-65344, status.GetCode());
            Assert.Equal("Array out of bounds in \"Identify\"", status.GetMessage());
            Assert.Equal(-65346, calculs.Resolve(linkers, modules, values, measured).GetCode());
        }
    }

    [Fact]
    public void KeyCheckFailsWithNoKeyAndNamesHaspInItsMessage()
    {
        using (HardLockWrapper hardLock = new HardLockWrapper())
        {
            int code = hardLock.check();
            // With no key present, check answers a code other than OK, and the code's message is
            // tagged with the HASP source.
            Assert.NotEqual((int)HardLockStatus.OK, code);
            Assert.StartsWith("(HASP) ", hardLock.getStatusMessageFromCode(code));
        }
    }
}
