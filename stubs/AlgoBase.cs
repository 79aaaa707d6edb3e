// Stand-in for the host framework's algo base (AlgoBase): the members that the algo and its
// example host use. The real framework belongs to the programmer's host software.
using System;
using System.Collections.Generic;
using System.Linq;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoBase
{
    /// <summary>
    /// A soft processor design whose byte code the programmer runs.
    /// </summary>
    public interface IMicroBlaze
    {
        byte[] GetByteCode();
    }

    public static class MicroBlazeHandler
    {
        /// <summary>
        /// Hands the design's byte code to the programmer's soft processor, which restarts with it.
        /// </summary>
        public static void LoadByteCode(IMicroBlaze design, VhdlMB3_V03Api api)
        {
            api.LoadByteCode(design.GetByteCode());
        }
    }

    /// <summary>
    /// What the host knows of an algo: its description, the programmer it runs on, its operations.
    /// </summary>
    public abstract class BaseAlgo
    {
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public string MemorySize { get; set; }
        public uint DeviceId { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public byte[] ChipId { get; set; }
        public uint DriverId { get; set; }
        public string FootNotes { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public List<int> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        /// <summary>
        /// The programmer, handed in by the host before Init.
        /// </summary>
        public IAlgoFpgaMB3_V03 FpgaApi { get; set; }

        /// <summary>
        /// The socket this algo instance runs on.
        /// </summary>
        public int DutId { get; set; }

        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IMemoryRegion> MemoryRegions { get; } = new List<IMemoryRegion>();

        public abstract void Init();
        public abstract bool DoContinuityTest();
        public abstract bool DoEmptySocketTest();
        public abstract string CollectDeviceInfo();

        /// <summary>
        /// One id for the driver: device id in bits 31:16, version in 15:8, algo type version in
        /// 7:4 and flavor in 3:0.
        /// </summary>
        protected static uint CalculateDriverId(uint deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return deviceId << 16 | (uint)(version & 0xFF) << 8 | (uint)(algoTypeVersion & 0xF) << 4 | (uint)(algoFlavor & 0xF);
        }

        /// <summary>
        /// "120139,120140" gives the adapter ids 120139 and 120140.
        /// </summary>
        protected static List<int> CreateAdapterListFromAdapterString(string adapters)
        {
            return SplitList(adapters).Select(int.Parse).ToList();
        }

        protected static List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return SplitList(partNames).ToList();
        }

        private static IEnumerable<string> SplitList(string list)
        {
            return list.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
