/*
 * Drives the algo against a simulated IRPS5401 chip: Init's setup, the empty-socket test, the ID
 * check's refusals, power sequencing and a full program, verify and read cycle. Also covers the
 * I2C design's calls and the data helpers that read status registers. Tests that use memory
 * operations first run PowerUp and then the ID check (PreRegionOperations[0]), in that order.
 * Images are 4 configuration bytes, then a mask of ImageSize bytes, then user images of ImageSize
 * bytes each.
 */
using System;
using System.Linq;
using AlgoInfIRPS5401;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoIRPS5401Tests
{
    public class HardwareJobTests
    {
        private const int ImageSize = 0x1800;

        private static T Operation<T>(AlgoIRPS5401 algo, string name) =>
            (T)algo.ProgramMemory.Operations.Single(o => o.Name == name);

        private static void Run(AlgoIRPS5401 algo, string name, byte[] image)
        {
            // The buffer spans the whole region, and Length tells the operation how many of its
            // bytes are the image. Only BeginWrite is called here.
            var data = new byte[algo.ProgramMemory.Size];
            image.CopyTo(data, 0);
            Operation<IConsumeDataV3>(algo, name).BeginWrite(new MultiSlice { Data = data, Length = image.Length });
        }

        /// <summary>
        /// 4 configuration bytes, the mask, then the user images, from a seed.
        /// </summary>
        private static byte[] Image(int userImages, int seed)
        {
            // Image(3, 1) is 4 + 4 * 0x1800 = 24580 bytes: the configuration bytes, the mask and
            // three user images.
            var image = new byte[4 + (userImages + 1) * ImageSize];
            new Random(seed).NextBytes(image);
            return image;
        }

        [Fact]
        public void InitLoadsTheByteCodeAndSetsUpTheRegionAndIdCheck()
        {
            var algo = Host.InitAlgo(new Irps5401Chip());

            // The handshake passed and the interface's INIT answered OK.
            Assert.Equal(0u, algo.FpgaApiMb3V03.MBReadMemory(0));
            Assert.Equal("ID Check", ((IOperation)algo.PreRegionOperations[0]).Name);
            Assert.Equal("Program Memory", algo.MemoryRegions.Single().Name);
            Assert.Equal(new[] { "Program", "Read", "Verify" }, algo.ProgramMemory.Operations.Select(o => o.Name));
        }

        [Fact]
        public void EmptySocketTestFindsOnlyAnIrps5401()
        {
            var other = new Irps5401Chip();
            // Changing the word at 0xFC makes the chip answer with a value other than the one the
            // ID read expects, so the socket counts as empty.
            other.WriteWord(0xFC, 0x0353);

            Assert.False(Host.InitAlgo(new Irps5401Chip()).DoEmptySocketTest());
            Assert.True(Host.InitAlgo(null).DoEmptySocketTest());
            Assert.True(Host.InitAlgo(other).DoEmptySocketTest());
        }

        [Theory]
        [InlineData(0xFC, 0x0000)] // not an IRPS5401
        [InlineData(0x56, 0x1A1F)] // five configuration slots used
        [InlineData(0x56, 0x0201)] // two user images at most ...
        public void IdCheckRefusesAWrongOrUsedUpChip(uint register, uint value)
        {
            var chip = new Irps5401Chip();
            // This is set before InitAlgo, so the first ID check passes on a chip with slots left.
            // Only the register written afterwards causes the second check to fail.
            chip.WriteWord(0x5A, 0x0003); // ... and two used
            var algo = Host.InitAlgo(chip);
            algo.PowerUp.Run();
            algo.PreRegionOperations[0].Run();

            chip.WriteWord(register, value);

            Assert.Throws<ViperException>(() => algo.PreRegionOperations[0].Run());
        }

        [Fact]
        public void ChipAnswersOnlyBetweenPowerUpAndPowerDown()
        {
            var algo = Host.InitAlgo(new Irps5401Chip());
            var api = algo.FpgaApiMb3V03;
            var i2c = algo.IRPS5401Parameters.AlgoI2CDesignIRPS5401;
            // Before power up, the word read gives 0xFFFF instead of the chip's answer.
            Assert.Equal(0xFFFFu, i2c.ReadWord(0xFC));

            algo.PowerUp.Run();
            Assert.Equal(0x0352u, i2c.ReadWord(0xFC));
            Assert.True(api.VioOn && api.VccOn && api.VppOn);
            Assert.True(api.ReadPin("EX7") && api.ReadPin("EX3") && api.ReadPin("EX4"));

            algo.PowerDown.Run();
            Assert.Equal(0xFFFFu, i2c.ReadWord(0xFC));
            Assert.False(api.VioOn || api.VccOn || api.VppOn);
            // EX5 is low after power down as well, although the test never checks it as high after
            // power up.
            Assert.False(api.ReadPin("EX7") || api.ReadPin("EX3") || api.ReadPin("EX4") || api.ReadPin("EX5"));
        }

        [Fact]
        public void ProgramVerifyAndReadBackThreeUserImages()
        {
            var image = Image(3, 1);
            var algo = Host.InitAlgo(new Irps5401Chip());
            algo.PowerUp.Run();
            algo.PreRegionOperations[0].Run();

            Run(algo, "Program", image);
            Run(algo, "Verify", image);
            var dump = new MultiSlice { Data = new byte[algo.ProgramMemory.Size] };
            Operation<IProduceDataV3>(algo, "Read").Read(dump);

            Assert.Equal(image.Take(4), dump.Data.Take(4));
            var mask = image.Skip(4).Take(ImageSize).ToArray();
            // There are 26 user-image slots. The three programmed slots read back as image AND
            // mask, and the others as zeros. For example, an image byte 0xF3 under a mask byte
            // 0x0F reads back as 0x03.
            for (int k = 0; k < 26; k++)
            {
                var expected = k < 3 ? image.Skip(4 + (k + 1) * ImageSize).Take(ImageSize).Select((b, i) => (byte)(b & mask[i])) : new byte[ImageSize];
                Assert.Equal(expected, dump.Data.Skip(4 + (k + 1) * ImageSize).Take(ImageSize));
            }
            // One-time programmable: a second Program is refused, another image does not verify.
            Assert.Throws<ViperException>(() => Run(algo, "Program", image));
            Assert.Throws<ViperException>(() => Run(algo, "Verify", Image(3, 2)));
        }

        [Fact]
        public void I2cDesignReadsAndWritesTheChipThroughTheMailbox()
        {
            var chip = new Irps5401Chip();
            var algo = Host.InitAlgo(chip);
            var i2c = algo.IRPS5401Parameters.AlgoI2CDesignIRPS5401;
            // Before power up, ReadConfigOTP reports Fail.
            Assert.True(i2c.ReadConfigOTP(63).Fail); // not powered up
            algo.PowerUp.Run();

            // ReadId returns false when it succeeds, and gives the word through id.
            Assert.False(i2c.ReadId(out uint id, 0xFC));
            Assert.Equal(0x0352u, id);
            // WriteByte returns 0 when it succeeds, and the following ReadByte returns the written
            // value.
            Assert.Equal(0u, i2c.WriteByte(0x20, 0x5A));
            Assert.Equal(0x5Au, i2c.ReadByte(0x20));
            Assert.Equal(0u, i2c.DelayMs(1));
            Assert.False(i2c.WaitBlockDma().Fail);
        }

        [Fact]
        public void DataHelpersReadTheChipStatus()
        {
            var chip = new Irps5401Chip();
            chip.WriteWord(0x56, 0x1A07);
            chip.WriteWord(0x58, 0x0001);
            chip.WriteWord(0x5A, 0x0005);
            var algo = Host.InitAlgo(chip);
            var data = algo.AlgoIRPS5401Data;
            algo.PowerUp.Run();

            // These three helpers each give 3 from the register values written before InitAlgo.
            Assert.Equal(3u, data.GetNextCnfgSectionProgPoint());
            Assert.Equal(3u, data.GetCnfgImageProgrammedNumber());
            Assert.Equal(3u, data.GetNextUserSectionProgPoint());
            Assert.Equal(26u, data.GetMaxUserImageNumber());
            data.ReadCommand();
            // ReadCommand leaves 0x0341 in register 0x88.
            Assert.Equal(0x0341u, chip.ReadWord(0x88));

            Assert.Equal(1u, data.GetUserPasswordCorrect());
            Assert.Equal(0u, chip.ReadWord(0x8A));
            // Clearing register 0x6C directly changes the result to 0, and the check then leaves
            // 0xA55A in register 0x8A.
            chip.Registers[0x6C] = 0;
            Assert.Equal(0u, data.GetUserPasswordCorrect());
            Assert.Equal(0xA55Au, chip.ReadWord(0x8A));

            // ReturnStatus puts together one phrase for each recognised bit, each followed by a
            // separator.
            Assert.Equal("bit4, pre CRC error, ", data.ReturnStatus(0x0011));
            Assert.Equal("Programming failed, bit6, post CRC error, bit8, more configs in file ", data.ReturnStatus(0x0140));
        }
    }
}
