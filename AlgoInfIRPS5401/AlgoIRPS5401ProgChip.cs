using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.EquipIntf;
using AlgoPhy;
using AlgoFoundation;
using ViperExceptions;
using AlgoI2cDesignDorrinorIRPS5401;

namespace AlgoInfIRPS5401
{
    // This class describes a programmer chip image. Regions can compare
    // their boot header against the status codes returned from the programmer
    // chip in order to determine if the chip supports the boot header.
    public class AlgoIRPS5401ProgChip : MemoryRegionV4
    {
        public AlgoIRPS5401ProgChip(string name, long size,
            IDictionary<string, string> regionFeature, VhdlMB3_V03Api api,AlgoIRPS5401Parameters parameters, AlgoIRPS5401Data data)
            : base(name, size, 1, 0, 0xFF, 1, true, 0, regionFeature)
        {
            // All three operations share one api and parameters instance. Only Write gets the data
            // object, which it needs for the next-user pointer check.
            Operations.Add(new AlgoIRPS5401WriteMemory(api, parameters, size, data));
            Operations.Add(new AlgoIRPS5401ReadMemory(api, parameters, size));
            Operations.Add(new AlgoIRPS5401VerifyMemory(api, parameters, size));
        }

        //******************* Program Operation *********************

        // Driver to write memory from the PC through the programmer
        // chip to the device.
        [Serializable]
        public class AlgoIRPS5401WriteMemory : IConsumeDataV3
        {
            private AlgoIRPS5401Parameters _params;
            private AlgoIRPS5401Data _data;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
            private VhdlMB3_V03Api _api;
            private uint _startOffset;
            private uint _ImageCount;
            public AlgoIRPS5401WriteMemory(VhdlMB3_V03Api api, AlgoIRPS5401Parameters parameters, long size, AlgoIRPS5401Data data)
            {
                _params = parameters;
                _api = api;
                SliceSize = size;
                _data = data;
                
            }

            // The size of the image must be post-processed to round up to the nearest byte
            // programming boundary in order to obtain a slice-aligned image
            public long SliceSize { get; set; }

            public void BeginWrite(IMultiSlice slice)
            {
                uint NextUserPointer;
                MbApiResponse response;

                //Passed in header size does not include loop sections we need to program.  Add it and find out how many images we need to program
                _ImageCount = ((uint)(slice.Length) / AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS)-1;

                // The image count is Length / DEVICE_IMAGE_REGISTERS minus one, as uint
                // arithmetic. If Length is 4 times DEVICE_IMAGE_REGISTERS, three user images are
                // handled. Length must hold at least one image's worth of bytes.
                Logger.Info("DUT{0}  Length:0x{1:X}, NumOfSlice:0x{2:X}, SliceOffset:{3:X}, _ImageCount: {4:X} ",
                                _params.DutId,
                                slice.Length,
                                slice.NumberOfSlices,
                                slice.SliceOffset,
                                _ImageCount);

                // Runs before anything is staged or written, so a part whose next-user pointer is
                // already nonzero is rejected untouched.
                NextUserPointer = _data.GetNextUserSectionProgPoint();
                if (NextUserPointer != 0)
                {
                    throw new ViperException(ErrorCodes.AlgoFailure,
                        string.Format(" Next USER section programming pointer {0}, reprogramming is not supported", NextUserPointer));
                }

                // ProgramConfigOTP and ProgramUserOTP take no data argument, so the whole slice is
                // staged in programmer DRAM at 0x100000 first. SliceSize must fit in an int.
                _api.MBWriteDRAM(slice.Data, 0, AlgoI2cDesignIRPS5401.MB_DRAM_BUFFER_OFFSET, (int)SliceSize);

                // The configuration section is programmed before any user image. If it fails, no
                // user image is attempted.
                response = _params.AlgoI2CDesignIRPS5401.ProgramConfigOTP();
                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.AlgoEquipmBaseCommFail, response.ResponseString);
                }

                // Images are programmed as indices 0 to _ImageCount-1. The first failure throws
                // and leaves earlier images already programmed.
                for (uint i=0; i < _ImageCount; i++)
                {
                    Logger.Info("DUT{0}  program otp image {1}",
                                _params.DutId,
                                i);
                    response = _params.AlgoI2CDesignIRPS5401.ProgramUserOTP(i);
                    if (response.Fail)
                    { 
                        throw new ViperException(ErrorCodes.AlgoFailure, response.ResponseString);
                    }
                }

            }

            /// <summary>
            /// Does nothing, because BeginWrite stages, programs and checks everything itself.
            /// </summary>
            public void EndWrite(IMultiSlice slice)
            {

            }

            // This command will not be called because this driver does not
            // check the pass / fail state of the range.
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {

            }

            public void EndRange(int[] rangeCrc)
            {

            } 
            /// <summary>
            /// Throws, so callers must use the int[] overload, which returns without doing
            /// anything.
            /// </summary>
            public void EndRange()
            {
                throw new NotSupportedException();
            }

            // This command should return true if the driver detects an error
            // with this region when the overall algorithm is run.
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public bool Optional { get { return true; } }

            private bool _enabled = true;

            public bool Enabled { get { return _enabled; } set { _enabled = value; } }

            public string Name { get { return "Program"; } }

            /// <summary>
            /// Program is the only operation in this file that reports it changes the device.
            /// </summary>
            public bool ModifiesDevice { get { return true; } }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }
 
        }

        //******************* Verify Operation *********************
        // Driver to verify the contents of a device against a binary file
        // on the PC.
        [Serializable]
        public class AlgoIRPS5401VerifyMemory : IConsumeDataV3
        {
            private AlgoIRPS5401Parameters _params;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
            private VhdlMB3_V03Api _api;
            private uint _ImageCount;

            public AlgoIRPS5401VerifyMemory(VhdlMB3_V03Api api, AlgoIRPS5401Parameters parameters, long size)
            {
                _params = parameters;
                _api = api;
                SliceSize = size;
            }

            // The size of the image must be post-processed to round up to the nearest byte
            // programming boundary in order to obtain a slice-aligned image
            public long SliceSize { get; set; }

            public void BeginWrite(IMultiSlice slice)
            {
                MbApiResponse response;
                // The address is used only in the log line below. The product is cast to uint, so
                // large offsets wrap.
                uint address = (uint)(slice.SliceOffset * SliceSize);

                //Passed in header size does not include loop sections we need to program.  Add it and find out how many images we need to program
                _ImageCount = ((uint)(slice.Length) / AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS)-1;

                Logger.Info("***DUT{0} BeginVerify -@ 0x{1:X} Length:0x{2:X}, NumOfSlice:0x{3:X}, SliceOffset:{4:X}, SliceSize:{5:X}, _ImageCount: {6:X} ",
                                _params.DutId,
                                address,
                                slice.Length,
                                slice.NumberOfSlices,
                                slice.SliceOffset,
                                SliceSize,
                                _ImageCount
                                );

                // Same staging as Program, since VerifyConfigOTP and VerifyUserOTP also take no
                // data argument.
                _api.MBWriteDRAM(slice.Data, 0, AlgoI2cDesignIRPS5401.MB_DRAM_BUFFER_OFFSET, (int)SliceSize);

                // Passes 63, the same value Read passes to ReadConfigOTP. Keep the two calls in
                // step.
                response = _params.AlgoI2CDesignIRPS5401.VerifyConfigOTP(63);
                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.AlgoEquipmBaseCommFail, response.ResponseString);
                }

                // Verifies the same image indices Program wrote, derived from the slice length in
                // the same way.
                for ( uint i=0; i < _ImageCount; i++)
                {
                    Logger.Info("DUT{0}  verify otp image {1}",
                                _params.DutId,
                                i);
                    response = _params.AlgoI2CDesignIRPS5401.VerifyUserOTP(i);
                    if (response.Fail)
                    {
                        throw new ViperException(ErrorCodes.AlgoEquipmBaseCommFail, response.ResponseString);
                    }
                }
            }

            public void EndWrite(IMultiSlice slice)
            {

            }

            // This command will not be called because this driver does not
            // check the pass / fail state of the range.
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {

            }

            public void EndRange(int[] rangeCrc)
            {

            }
            /// <summary>
            /// Throws, while EndRange(int[]) returns without doing anything.
            /// </summary>
            public void EndRange()
            {
                throw new NotSupportedException();
            }

            // This command should return true if the driver detects an error
            // with this region when the overall algorithm is run.
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public bool Optional { get { return true; } }

            private bool _enabled = true;

            public bool Enabled { get { return _enabled; } set { _enabled = value; } }

            public string Name { get { return "Verify"; } }

            public bool ModifiesDevice { get { return false; } }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }
        }

        // Driver to read data from a device and store it in the data engine.
        [Serializable]
        public class AlgoIRPS5401ReadMemory : IProduceDataV3
        {
            private AlgoIRPS5401Parameters _params;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
            private VhdlMB3_V03Api _api;
            private uint _startOffset;

            public void EndRange()
            {
                throw new NotSupportedException();
            }

            public long SliceSize { get; set; }

            private bool _enabled = true;

            public AlgoIRPS5401ReadMemory(VhdlMB3_V03Api api, AlgoIRPS5401Parameters parameters, long size)
            {
                _api = api;
                _params = parameters;
                SliceSize = size;
            }

            // This command must store the data read in the slice and update the
            // range CRC data inside the slice.
            public void Read(IMultiSlice dataSlice)
            {
                uint UserBytes;
                uint address = (uint)(dataSlice.SliceOffset * SliceSize);
                
                byte[] bytes;
                byte[] b;
                Logger.Info("***DUT{0} BeginRead -@ 0x{1:X} Length:0x{2:X}, NumOfSlice:0x{3:X}, SliceOffset:{4:X}, SliceSize:{5:X}",
                                _params.DutId,
                                address,
                                dataSlice.Length,
                                dataSlice.NumberOfSlices,
                                dataSlice.SliceOffset,
                                SliceSize);

                // Reads the configuration section into programmer DRAM. Its first 4 bytes at
                // 0x100000 are copied into the slice below.
                MbApiResponse response = _params.AlgoI2CDesignIRPS5401.ReadConfigOTP(63);
                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.AlgoEquipmBaseCommFail, response.ResponseString);
                }
                //Read # of bytes from header
                b = _api.MBReadDRAM(AlgoI2cDesignIRPS5401.MB_DRAM_BUFFER_OFFSET, 4);
                // Only Data[0..3] are filled from the header; bytes 4 to 6147 of the slice are
                // never written here.
                for (int i = 0; i < 4; i++)
                dataSlice.Data[i] = b[i];
                // Read user section
                //Clear buffer
                bytes = new byte[AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS];
                int j = 0;
                 foreach (var member in bytes)
                {
                    bytes[j] = 0;
                    j++;
                }
                  
                b = new byte[AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS];
                // Always reads 26 user images, whatever the header bytes say or however many
                // images were programmed.
                for (uint k = 0; k < 26; k++)
                {
                    Logger.Info("***DUT{0} Read image 0x{1:X} ", _params.DutId, k);
                    // Zeroes the 6144-byte staging area before every image read, so bytes left
                    // over from the previous image can't be read back as part of this one.
                    _api.MBWriteDRAM(bytes, 0, AlgoI2cDesignIRPS5401.MB_DRAM_BUFFER_OFFSET, (int)AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS);//clear out dram for read
                    response = _params.AlgoI2CDesignIRPS5401.ReadUserOTP(k);
                    if (response.Fail)
                    {
                        throw new ViperException(ErrorCodes.AlgoEquipmentIdle, response.ResponseString);
                    }
                    Array.Fill(b, (byte)0);
                    // Replaces b with a fresh array of DEVICE_IMAGE_REGISTERS bytes from DRAM. The
                    // copy loop below indexes exactly that many bytes.
                    b = _api.MBReadDRAM(AlgoI2cDesignIRPS5401.MB_DRAM_BUFFER_OFFSET, (int)AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS);
                    // Image k lands at (k+1)*6144+4, so k=0 starts at 6148 and k=25 at 159748.
                    // Data must hold at least 159748 + DEVICE_IMAGE_REGISTERS bytes.
                    UserBytes = (k+1) * AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS + 4;
                    for (int l = 0; l < AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS; l++)
                    {
                        dataSlice.Data[l+UserBytes] = b[l];
                    }
                      
                }   

            }

            // This command will not be called because this driver does not
            // check the pass / fail state of the range.
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                // Only logs. No range state is kept for Read.
                Logger.Info("   DUT{0}  ****   Read **** - BeginRange ",_params.DutId);
            }

            public void EndRange(int[] rangeCrc)
            {

                // Unlike Program and Verify, Read throws here, so a caller must not end a range on
                // this operation with CRC data.
                throw new NotSupportedException();
            }

            public bool Optional { get { return true; } }

            public bool Enabled { get { return _enabled; } set { _enabled = value; } }

            public string Name { get { return "Read"; } }
            public bool ModifiesDevice { get { return false; } }

            // This command should return true if the driver detects an error
            // with this region when the overall algorithm is run.
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }
        }


        //******************* Blank Check Operation *********************
        // Driver to repeatedly verify the contents of device against a given
        // pattern.
        [Serializable]
        public class AlgoIRPS5401BlankCheckMemory : IRepeatDataV3
        {
            private AlgoIRPS5401Parameters _parms;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
            private VhdlMB3_V03Api _api;

            private bool _enabled;

            /// <summary>
            /// Every data-path method of this operation throws NotSupportedException. Only its
            /// properties and Validate/Test are usable.
            /// </summary>
            public AlgoIRPS5401BlankCheckMemory(VhdlMB3_V03Api api, AlgoIRPS5401Parameters parameters)
            {
                _parms = parameters;
                _api = api;
                _enabled = true;

                _buffer = new byte[1];
            }

            public bool Optional { get { return true; } }

            public bool Enabled { get { return _enabled; } set { _enabled = value; } }

            public string Name { get { return "BlankCheck"; } }

            public bool ModifiesDevice { get { return false; } }

            // The size of the image must be post-processed to round up to the nearest byte
            // programming boundary in order to obtain a slice-aligned image
            public long SliceSize { get; set; }

            // The region size must a multiple of this value
            public long RepeatLength { get { return 2; } set { } }

            /// <summary>
            /// RepeatData always returns this one-byte buffer. Its setter, like RepeatLength's,
            /// discards the assigned value.
            /// </summary>
            private readonly byte[] _buffer;

            // Data to be repeated for this operation.
            public byte[] RepeatData { get { return _buffer; } set { } }

            public void BeginWrite(IMultiSlice slice)
            {
                throw new NotSupportedException();
            }

            public void EndWrite(IMultiSlice slice)
            {
                throw new NotSupportedException();
            }

            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                throw new NotSupportedException();
            }

            public void EndRange(int[] rangeCrc)
            {
                throw new NotSupportedException();
            }

            public void EndRange()
            {
                throw new NotSupportedException();
            }

            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }
      
        }

    }

    
    
    /// <summary>
    /// The section identifiers are fixed numbers, not a contiguous range, so don't iterate over
    /// them or rely on their order.
    /// </summary>
    public enum ConfigSections : int
    {
        CONFIG_SECTION = 0x00000004,
        PMBUSLOOPA_SECTION = 0x00000007,
        PMBUSLOOPB_SECTION = 0x00000009,
        SVIxLOOPA_SECTION = 0x0000000D,
        SVIxLOOPB_SECTION = 0x0000000E,
        SVIDLOOPD_SECTION = 0x0000000F,
        PARTIAL_CONFIG_SECTION = 0x0000000A,
        PARTIAL_PMBUS_SECTION = 0x0000000B,
        PATCH_SECTION = 0x00000010,
        PARTIAL_SVIx_SECTION = 0x00000011,
    };
    

}
