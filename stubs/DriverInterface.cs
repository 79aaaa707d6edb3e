// Stand-in for the host framework's driver interface: the types through which the host runs an
// algo's operations and memory regions.
using System;
using System.Collections.Generic;
using System.IO;

namespace DataIO.Viper.DriverInterface.Driver
{
    /// <summary>
    /// An operation the host runs as a whole, such as power up or the ID check.
    /// </summary>
    public interface IRun
    {
        void Run();
    }

    public interface IOperation
    {
        string Name { get; }
    }

    /// <summary>
    /// A region operation that takes the image from the host (program, verify).
    /// </summary>
    public interface IConsumeDataV3 : IOperation
    {
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
    }

    /// <summary>
    /// A region operation that hands the device's contents to the host (read).
    /// </summary>
    public interface IProduceDataV3 : IOperation
    {
        void Read(IMultiSlice dataSlice);
    }

    public interface IRepeatDataV3 : IOperation
    {
    }

    /// <summary>
    /// A part of a region's image: Data holds the bytes, Length how many of them are the image's.
    /// </summary>
    public interface IMultiSlice
    {
        byte[] Data { get; }
        long Length { get; }
        long NumberOfSlices { get; }
        long SliceOffset { get; }
    }

    public class MultiSlice : IMultiSlice
    {
        public byte[] Data { get; set; }
        public long Length { get; set; }
        public long NumberOfSlices { get; set; } = 1;
        public long SliceOffset { get; set; }
    }

    public interface IMemoryRegion
    {
        string Name { get; }
        long Size { get; }
        List<IOperation> Operations { get; }
    }

    public class DriverValidationError
    {
    }

    public enum DriverOperationType
    {
        Operation,
        StartJobTransaction,
        EndJobTransaction,
        EndVerifyJobTransaction,
    }

    /// <summary>
    /// One step of a job: an operation to run, or a transaction over the listed regions.
    /// </summary>
    public class DriverOperation
    {
        public DriverOperation(DriverOperationType type, IOperation operation, int[] regions)
        {
            Type = type;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType Type { get; }
        public IOperation Operation { get; }
        public int[] Regions { get; }
    }

    public enum ExecutionFlowType
    {
        Program,
        Verify,
        Read,
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public class MemoryRange
    {
        public int MemoryRegionIndex { get; set; }
        public long StartByteOffset { get; set; }
        public long ByteLength { get; set; }
        public Stream UserDataStream { get; set; }
        public List<MemorySubRange> SubRangeIndexes { get; set; }
    }

    public class MemorySubRange
    {
        public int MemoryRegionIndex { get; set; }
        public long StartByteOffset { get; set; }
        public long ByteLength { get; set; }
    }

    [Flags]
    public enum ConfigurationAccess
    {
        InitiatorWriteable = 1,
        DriverReadable = 2,
        CheckPoint = 4,
        Datalog = 8,
    }

    public enum ConfigurationPresentation
    {
        Hidden = 1,
    }

    /// <summary>
    /// Marks a setting that the host can show, set or log.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string name = null, ConfigurationAccess access = 0, string description = null,
            ConfigurationPresentation presentation = 0)
        {
        }
    }

    public enum ManufacturerList
    {
        Infineon,
    }

    public enum VoltageLevels
    {
        V3000,
    }
}
