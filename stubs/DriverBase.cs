// Stand-in for the host framework's driver base: the memory region an algo describes.
using System;
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver
{
    /// <summary>
    /// A memory region of the device and the operations that program, read and verify it.
    /// </summary>
    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long size, int wordSize, long startAddress, byte blankValue,
            int sliceCount, bool enabled, int index, IDictionary<string, string> features)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; }
        public long Size { get; }
        public List<IOperation> Operations { get; } = new List<IOperation>();
    }

    public static class MemoryRegionV4Features
    {
        public const string BlankSpaceOptimizationDisabled = "BlankSpaceOptimizationDisabled";
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string name)
        {
        }
    }
}
