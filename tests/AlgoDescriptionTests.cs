/*
 * Checks the fixed description an initialised algo reports: its part, adapter, package and driver
 * id, its device-info JSON and its continuity-test answer. Also checks which steps
 * ConstructOperationQueue yields for each combination of flow, region list and job process, and
 * that Verify with no region is refused.
 */
using System.Linq;
using AlgoInfIRPS5401;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoIRPS5401Tests
{
    public class AlgoDescriptionTests
    {
        // The host's job process, as AlgoIRPS5401Parameters.JobProcess describes it.
        public enum JobProcess { Burn = 0, VerifyOnly = 3 }

        /// <summary>
        /// Each test builds a new algo, so a job process set in one case does not carry over to the
        /// next.
        /// </summary>
        private static AlgoIRPS5401 InitAlgo() => Host.InitAlgo(new Irps5401Chip());

        [Fact]
        public void DescribesThePartItsAdapterAndDriverId()
        {
            var algo = InitAlgo();

            Assert.Equal(new[] { "IRPS5401M" }, algo.PartNames);
            Assert.Equal(new[] { 120139 }, algo.AdapterIds);
            Assert.Equal("QFN56", algo.DevicePackage);
            Assert.Equal(0x473E0010u, algo.DriverId);
            Assert.False(algo.DoContinuityTest());
        }

        [Fact]
        public void CollectDeviceInfoIsVersionedJson()
        {
            Assert.Equal("{\"Version\":1,\"device\":{}}", InitAlgo().CollectDeviceInfo());
        }

        /// <summary>
        /// Burn on region 0 adds a transaction and a power cycle around the ID check. VerifyOnly
        /// keeps only the end transaction. Region 1 and the Read flow leave only the ID check.
        /// </summary>
        [Theory]
        [InlineData(ExecutionFlowType.Program, new[] { 0 }, JobProcess.Burn,
            "ID Check,StartJobTransaction,Power Down,Power Up,EndJobTransaction")]
        [InlineData(ExecutionFlowType.Program, new[] { 0 }, JobProcess.VerifyOnly, "ID Check,EndJobTransaction")]
        [InlineData(ExecutionFlowType.Program, new[] { 1 }, JobProcess.Burn, "ID Check")]
        [InlineData(ExecutionFlowType.Verify, new[] { 0 }, JobProcess.Burn, "ID Check,EndVerifyJobTransaction")]
        [InlineData(ExecutionFlowType.Read, new[] { 0 }, JobProcess.Burn, "ID Check")]
        public void OperationQueueFollowsFlowRegionAndJob(ExecutionFlowType type, int[] regions, JobProcess job, string steps)
        {
            var algo = InitAlgo();
            algo.JobBceProcessEnum = job;

            var queue = algo.ConstructOperationQueue(type, regions);

            // Step names are joined with commas, and steps without an operation are named by their
            // type.
            Assert.Equal(steps, string.Join(",", queue.Select(o => o.Operation?.Name ?? o.Type.ToString())));
        }

        [Fact]
        public void VerifyWithoutARegionIsRefused()
        {
            // An empty region array for the Verify flow throws ViperException instead of returning
            // a queue.
            Assert.Throws<ViperException>(() => InitAlgo().ConstructOperationQueue(ExecutionFlowType.Verify, new int[0]));
        }
    }
}
