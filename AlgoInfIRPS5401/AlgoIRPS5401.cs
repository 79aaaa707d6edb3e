/*
 * Driver algorithm for the IRPS5401M in a QFN56 socket, acting as both the operation-queue builder
 * and the `.mic` file loader. The constructor fills in the static device attributes and creates
 * the shared data helper and the file loader. Init must run next: it builds the parameter object,
 * the power-up, power-down and ID-check operations, and the program memory region that every later
 * call uses. ConstructOperationQueue then orders those operations for program or verify.
 * DetectTranslatedImage and TranslateImage turn a `.mic` file into the raw image and record how
 * many user images it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViperExceptions;
using AlgoPhy;
using AlgoFoundation;
using DataIO.LumenX;
using System.IO;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using AlgoI2cDesignDorrinorIRPS5401;
using Newtonsoft.Json;

namespace AlgoInfIRPS5401
{
    public partial class AlgoIRPS5401 : AlgoBase.BaseAlgo, IDriverOperationQueue, IFileLoader
    {
        /// <summary>
        /// No continuity test defined.
        /// </summary>
        /// <returns></returns>
        public override bool DoContinuityTest()
        {
            // Returning false reports that no continuity test is run for this part.
            return false;
        }
        /// <summary>
        /// This function returns true if the socket is empty.
        /// </summary>
        /// <returns></returns>
        public override bool DoEmptySocketTest()
        {
            bool isEmptySocket = false;
            // Depends on Init having created PowerUp, IRPS5401Parameters and FpgaApiMb3V03. The
            // byte code is reloaded and the handshake redone before the I2C interface is set up,
            // the same sequence AlgoIRPS5401IdCheck.Run uses.
            PowerUp.Run();
            AlgoBase.MicroBlazeHandler.LoadByteCode(IRPS5401Parameters.AlgoI2CDesignIRPS5401, FpgaApiMb3V03);
            AlgoIRPS5401Data.HandshakeWithMbCodeAtStartup();

            IRPS5401Parameters.AlgoI2CDesignIRPS5401.SetupInterface();
            uint devId = IRPS5401Parameters.AlgoI2CDesignIRPS5401.ReadWord(0xFC);
            FpgaDesign.Logger.Info(" product_id - 0xFC - chip Value = 0x{0:X}", devId);
            // The expected value is the one Init builds from ChipId ({0x52, 0x03} gives 0x0352),
            // not the DeviceId attribute 0x473E. Any other reading counts as an empty socket.
            if (devId != IRPS5401Parameters.DeviceId)
            {
                isEmptySocket = true;
            }
            
            // Power is removed whichever way the comparison went, before the result is returned.
            PowerDown.Run();
            return isEmptySocket;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AlgoIRPS5401()
        {
            // From AlgoBase::AlgoFrameworkAttribute
            Name                = "INF IRPS5401 support";
            DriverFeature       = "INF IRPS5401 support";
            Keywords            = "IRPS5401 Algo";

            // AlgoInterfaceV2Attribute
            AlgoTypeVersion      = 1;
            Version              = 0;
            AlgoFlavor           = 0;
            Manufacturer         = ManufacturerList.Infineon;
            IoVoltageLevels      = VoltageLevels.V3000;

            // AlgoInterfaceV2Attribute
            MemorySize           = "Configuration";
            DeviceId             = 0x473E;
            DeviceMenuName       = "IRPS5401M";
            PartNamesString      = "IRPS5401M";
            DevicePackage        = "QFN56";
            AdapterListString    = "120139";// Must be Same as AdapterShortName in Datalog.configuration.UD
            // Init combines these two bytes, low byte first, into IRPS5401Parameters.DeviceId, the
            // value compared with the word read from register 0xFC.
            ChipId               = new byte[2] { 0x52, 0x03 };
            // Init uses this as the byte size of the program memory region.
            McuFlashSize         = 0x028804; //Flash Size 165892

            // Must follow the assignments of DeviceId, Version, AlgoTypeVersion and AlgoFlavor
            // above, since the id is derived from their current values.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

            // AlgoInterfaceV2Attribute
            FootNotes            =
            "This device is OTP. This algorithm does not support blank check, erase, or reprogram operations.\r\n" +
                "- Configuration section: maximum 5 write cycles\r\n" +
                "- User section: up to 26 write cycles            \r\n" +
                "This algorithm only accepts `.mic` data files. \r\n" +
                "Load from Master dumps all 26 user images; each image size is `0x1800` bytes.\r\n" +
                "Dump file layout:\r\n" +
                "- `0x0000 ~ 0x0003`: Configuration section\r\n" +
                "- `0x0004 ~ 0x1803`: Mask area\r\n" +
                "- Remaining space: User images\r\n" +
                "The user section only write data to:\r\n" +
                "Page 0h  : 0x20-0x3B (register addresses 0x20 - 0x3B)\r\n" +
                "Page 4h  : 0x20-0x2B (register addresses 0x420 - 0x42B)\r\n" +
                "Page 6h  : 0x00-0xFF (register addresses 0x600 - 0x6FF)\r\n" +
                "Page 7h  : 0x00-0xFF (register addresses 0x700 - 0x7FF)\r\n" +
                "Page 8h  : 0x20-0x2B (register addresses 0x820 - 0x82B)\r\n" +
                "Page Ah  : 0x00-0xFF (register addresses 0xA00 - 0xAFF)\r\n" +
                "Page Bh  : 0x00-0xFF (register addresses 0xB00 - 0xBFF)\r\n" +
                "Page Ch  : 0x20-0x2B (register addresses 0xC20 - 0xC2B)\r\n" +
                "Page Eh  : 0x00-0xFF (register addresses 0xE00 - 0xEFF)\r\n" +
                "Page Fh  : 0x00-0xFF (register addresses 0xF00 - 0xFFF)\r\n" +
                "Page 10h : 0x20-0x2B (register addresses 0x1020 - 0x102B)\r\n" +
                "Page 12h : 0x00-0xFF (register addresses 0x1200 - 0x12FF)\r\n" +
                "Page 13h : 0x00-0xFF (register addresses 0x1300 - 0x13FF)\r\n" +
                "Page 14h : 0x20-0x21 (register addresses 0x1420 - 0x1421)\r\n" +
                "Page 16h : 0x00-0xFF (register addresses 0x1600 - 0x16FF)\r\n" +
                "Page 17h : 0x00-0xFF (register addresses 0x1700 - 0x17FF)\r\n\r\n" +
                "Always verify common registers. But only verify switcher registers if they are not disabled based on\r\n" +
                "register 0x38[4:0]/0x23[4]. \r\n" +
                "Compare read data with configuration data using associated masks. Note: The following registers\r\n" +
                "should be ignored due to an NVM restore bug - 0x16F9, 0x16FB, 0x16FD, 0x17B0, 0x17BC.\r\n";

            // From AlgoBase::AlgoFrameworkAttribute
            PinResourceFilter    = new String[] { "EX3&SKIP", "EX4&SKIP", "EX7&SKIP", "EX1","EX5"};
            AlgoVersioning       = new AlgoFoundation.AlgoVersioning("MB_3_V03");
            // The data helper gets its back-reference now, but it has no API or parameters until
            // Init calls its Init.
            AlgoIRPS5401Data     = new AlgoIRPS5401Data(this);
            FileLoaderRockyMic   = new FileLoaderRockyMic();
            JobChecksumModeName  = "MIC File CheckSum";
        }

        /// <summary>
        /// Bce Job Process Enum
        /// </summary>
        public Enum JobBceProcessEnum { get; set; }

        /// <summary>
        /// Public instance of the algo's data (data that should be reused) object.
        /// </summary>
        public AlgoIRPS5401Data AlgoIRPS5401Data { get; set; }

        /// <summary>
        /// Null until Init builds it. It is shared by reference with every operation and with the
        /// data helper, so they all see the same I2C design and expected device id.
        /// </summary>
        public AlgoIRPS5401Parameters IRPS5401Parameters { get; set; }

        /// <summary>
        /// FpgaApi as the MB3 V03 programmer API, set in Init.
        /// </summary>
        public VhdlMB3_V03Api FpgaApiMb3V03 { get; set; }

        /// <summary>
        /// Assigned in Init to an AlgoIRPS5401ProgChip sized by McuFlashSize, which is also added
        /// to MemoryRegions.
        /// </summary>
        [MemoryRegion("IRPS5401")]
        public MemoryRegionV4 ProgramMemory { get; set; }

        /// <summary>
        /// Configurable that indicates the MCU Flash size.
        /// </summary>
        [Configurable("MCU Flash Size", 
            ConfigurationAccess.InitiatorWriteable |
            ConfigurationAccess.Datalog,
            "",
            ConfigurationPresentation.Hidden)]
        public uint McuFlashSize { get; set; }

        // Algo read CRC from file then save to MCU_CRC_FROM_FILE
        [Configurable("CrcFileValue",
            ConfigurationAccess.DriverReadable |
            ConfigurationAccess.CheckPoint | 
            ConfigurationAccess.Datalog,
            "CRC value from file")]
        public uint CrcFileValue { get; set; }


        /// <summary>
        /// Set by TranslateImage to the number of whole 0x1800-byte images in the translated file.
        /// </summary>
        [Configurable()]
        public uint UserImageNumber { get; set; }


        /// <summary>
        /// Created in the constructor and reused by DetectTranslatedImage and TranslateImage.
        /// </summary>
        public FileLoaderRockyMic FileLoaderRockyMic { get; set; }

        /// <summary>
        /// This function initializes the flash object. 
        /// </summary>
        public override void Init()
        {
            // Sets algo adapter and part info
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // The as cast leaves this null when FpgaApi is another API type. The hardware startup
            // at the end of Init is then skipped, but the operations below still receive the null
            // reference.
            FpgaApiMb3V03 = FpgaApi as VhdlMB3_V03Api;

            // Initialize common parameters

            IRPS5401Parameters = new AlgoIRPS5401Parameters()
            {
                AlgoRef = this,
                DutId = DutId,
                AlgoI2CDesignIRPS5401 = new AlgoI2cDesignIRPS5401(FpgaApiMb3V03),
                DeviceId = (uint)ChipId[1] << 8 | ChipId[0],
            };

            // Initialize common data
           AlgoIRPS5401Data.Init(FpgaApiMb3V03, IRPS5401Parameters);

            // Power up
            PowerUp = new AlgoIRPS5401PowerUp(FpgaApiMb3V03, IRPS5401Parameters);

            // Power down
            PowerDown = new AlgoIRPS5401PowerDown(FpgaApiMb3V03, IRPS5401Parameters);


            // ConstructOperationQueue always enqueues PreRegionOperations[0], so the ID check
            // relies on being the first entry added here.
            PreRegionOperations.Add(new AlgoIRPS5401IdCheck(FpgaApiMb3V03, IRPS5401Parameters, AlgoIRPS5401Data));
           

            // Region properties: data is bound to the algo, blank-space optimization is turned
            // off, and each DMA transfer is capped at 0x40000 bytes.
            var memProps = new Dictionary<string, string>();
            memProps.Add("IsDataAlgoBound", "true");
            memProps.Add(MemoryRegionV4Features.BlankSpaceOptimizationDisabled, "true");
            memProps.Add("MaxDmaTransferSize", 0x40000.ToString());

            ProgramMemory = new AlgoIRPS5401ProgChip("Program Memory", McuFlashSize, memProps, FpgaApiMb3V03, IRPS5401Parameters, AlgoIRPS5401Data);

            MemoryRegions.Add(ProgramMemory);

            // Loads the byte code, does the handshake and sets up the I2C interface once at init,
            // so the device layer is ready before any operation runs.
            if (FpgaApiMb3V03 != null)
            {
                AlgoBase.MicroBlazeHandler.LoadByteCode(IRPS5401Parameters.AlgoI2CDesignIRPS5401, FpgaApiMb3V03);
                AlgoIRPS5401Data.HandshakeWithMbCodeAtStartup();
                IRPS5401Parameters.AlgoI2CDesignIRPS5401.SetupInterface();
            }
        }

        /// <summary>
        /// This algo is used to collect device info. It will return a string that contains
        /// all of the device info and is generally used for logging and/or forensic analysis.
        /// </summary>
        /// <returns></returns>
        public override string CollectDeviceInfo()
        {
            // Returns a JSON string with a single element in it.
            Info info = new Info();
            // Wraps a freshly created Info in an anonymous object, so Json.NET emits
            // {"Version":1,"device":{...}} with the Info members nested under device.
            var data = new { Version = 1, device = info };
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// This construct operation queue -- it add operations of the queue
        /// </summary>
        /// <param name="type"></param>
        /// <param name="enabledRegions"></param>
        /// <returns></returns>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {

            var queue = new Queue<DriverOperation>();
            // Convert.ToInt32 returns 0 for a null object, so an unset JobBceProcessEnum takes the
            // job == 0 branch below.
            int job = Convert.ToInt32(JobBceProcessEnum);

            Console.WriteLine(" ***  ConstructOperationQueue - {0}  *** ", type);

            Console.WriteLine("  *** Programming/Verify: Add Operation to the Queue: {0} ",
                ((IOperation)PreRegionOperations[0]).Name);
            // The ID check heads the queue for every flow type. A type other than Program or
            // Verify gets nothing else.
            queue.Enqueue(new DriverOperation(DriverOperationType.Operation, (IOperation)PreRegionOperations[0], null));

            if (type == ExecutionFlowType.Program)
            {

                // Program adds more only when region 0 is enabled. A null list, or one without
                // region 0, leaves just the ID check.
                if (enabledRegions != null && enabledRegions.Contains(0))
                {
                    // Job 0 wraps a power cycle (down, then up) inside a start/end job transaction
                    // for region 0. Any other job value only closes the transaction.
                    if (job == 0)
                    {
                        queue.Enqueue(new DriverOperation(DriverOperationType.StartJobTransaction, null, new[] { 0 }));
                        queue.Enqueue(new DriverOperation(DriverOperationType.Operation, (IOperation)PowerDown, null));
                        queue.Enqueue(new DriverOperation(DriverOperationType.Operation, (IOperation)PowerUp, null));
                        queue.Enqueue(new DriverOperation(DriverOperationType.EndJobTransaction, null, new[] { 0 }));
                    }
                    else
                    {
                        queue.Enqueue(new DriverOperation(DriverOperationType.EndJobTransaction, null, new[] { 0 }));
                    }
                }
            }
            else if (type == ExecutionFlowType.Verify)
            {
                // Unlike Program, Verify accepts any non-empty region list. When no region is
                // enabled it throws instead of returning a short queue.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.EndVerifyJobTransaction, null,
                        new[] { 0 }));
                }
                else
                    throw new ViperException(ErrorCodes.DriverUnknwn,
                        "ConstructOperationQueue has been called without a region enabled.");
            }
            return queue;
        }

        /// <summary>
        /// Job checksum mode
        /// </summary>
        public string JobChecksumModeName { get; set; }


        public string[] GetFileExtensions()
        {
            // Only `.mic` files are offered to the loader.
            return new[] { "*.mic" };
        }

        /// <summary>
        /// The loader is re-initialized before each detection. On failure, the loader's own
        /// response text is passed back to the caller.
        /// </summary>
        public Tuple<bool, string> DetectTranslatedImage(string filePath)
        {
            FileLoaderRockyMic.Init();
            var response = FileLoaderRockyMic.DetectMicFile(filePath);
            if (response.StatusFlag == true)
                return new Tuple<bool, string>(true, "MIC file found.");
            else
                return new Tuple<bool, string>(false, response.ResponseText);
        }

        public void TranslateImage(string filePath, FileStream translatedImage)
        {
            // The whole translated buffer is written to the output stream starting at its current
            // position.
            var byteBuffer = FileLoaderRockyMic.TranslateMicFile(filePath);
            translatedImage.Write(byteBuffer, 0, byteBuffer.Length);
            // Integer division by 0x1800: a 0x4800-byte buffer gives 3 images, and a trailing
            // partial image is not counted.
            UserImageNumber = (uint)byteBuffer.Length / AlgoIRPS5401Registers.DEVICE_IMAGE_REGISTERS;
        }
    }
}
