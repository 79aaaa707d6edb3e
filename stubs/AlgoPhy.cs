// Stand-in for the programmer (the MB3 V03 FPGA design and its soft processor) with one socket.
using System;
using System.Collections.Generic;
using DataIO.Logger;

namespace AlgoPhy
{
    /// <summary>
    /// The programmer's pins and rails.
    /// </summary>
    public interface IAlgoFpgaMB3_V03
    {
        void SetPin(string pin, bool high);
        bool ReadPin(string pin);
        void VioPowerUp(float volts);
        void VccPowerUp(float volts);
        void VppPowerUp();
    }

    public class MbApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
    }

    public static class FpgaDesign
    {
        public static DAIOLogger Logger { get; } = DAIOLogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// The programmer with one socket that holds a simulated IRPS5401, or none. Its soft processor
    /// answers the I2C design's mailbox commands at once; DRAM, pins and rails are kept as state.
    /// </summary>
    public class VhdlMB3_V03Api : IAlgoFpgaMB3_V03
    {
        private const uint StatusWord = 0x00, CommandWord = 0x04, I2cRegisterWord = 0x08, AddressWord = 0x10,
            DataWord = 0x14, DataTwoWord = 0x34;
        private const uint StatusFail = 0xEE00_0000, StatusUnknownCommand = 0xDEAD_BEEF;
        private const uint DramBuffer = 0x10_0000;

        private readonly uint[] _mailbox = new uint[32];
        private readonly Dictionary<string, bool> _pins = new Dictionary<string, bool>();
        private readonly byte[] _dram = new byte[0x20_0000];
        private bool _byteCodeRunning;

        private readonly Irps5401Chip _chip;

        /// <param name="chip">The chip in the socket; null for an empty socket.</param>
        public VhdlMB3_V03Api(Irps5401Chip chip)
        {
            _chip = chip;
        }

        public bool VioOn { get; private set; }
        public bool VccOn { get; private set; }
        public bool VppOn { get; private set; }

        /// <summary>
        /// Restarts the soft processor with the byte code; with none it does not run.
        /// </summary>
        public void LoadByteCode(byte[] byteCode)
        {
            _byteCodeRunning = byteCode != null;
            Array.Clear(_mailbox);
            _mailbox[StatusWord >> 2] = _byteCodeRunning ? 0x1200_55AAu : 0;
        }

        /// <summary>
        /// Writes a mailbox word; a command written to the command word runs at once.
        /// </summary>
        public void MBWriteMemory(uint data, uint address)
        {
            _mailbox[address >> 2] = data;
            if (address == CommandWord && _byteCodeRunning)
            {
                _mailbox[StatusWord >> 2] = Execute(data);
                _mailbox[CommandWord >> 2] = 0;
            }
        }

        public uint MBReadMemory(uint address)
        {
            return _mailbox[address >> 2];
        }

        public void MBWriteDRAM(byte[] buffer, int offset, uint dramAddress, int length)
        {
            Array.Copy(buffer, offset, _dram, dramAddress, length);
        }

        public byte[] MBReadDRAM(uint dramAddress, int length)
        {
            var bytes = new byte[length];
            Array.Copy(_dram, dramAddress, bytes, 0, length);
            return bytes;
        }

        public void SetPin(string pin, bool high) { _pins[pin] = high; }
        public bool ReadPin(string pin) { return _pins.TryGetValue(pin, out var high) && high; }
        public void VioPowerUp(float volts) { VioOn = true; }
        public void VioPowerDown() { VioOn = false; }
        public void VccPowerUp(float volts) { VccOn = true; }
        public void VccPowerDown() { VccOn = false; }
        public void VppPowerUp() { VppOn = true; }
        public void VppPowerDown() { VppOn = false; }

        // The chip answers I2C only while VCC is up.
        private bool ChipAnswers => _chip != null && VccOn;

        private uint Execute(uint command)
        {
            uint address = MBReadMemory(AddressWord);
            switch (command)
            {
                case 0x0F: // handshake request
                    return 0x6700_AA55;
                case 0x01: // INIT
                case 0x09: // DELAY_MS
                    return 0;
                case 0x03: // READ_BYTE
                    _mailbox[DataWord >> 2] = ChipAnswers ? _chip.Registers[address & 0xFF] : 0xFFFFu;
                    return 0;
                case 0x0B: // READ_WORD
                    _mailbox[DataWord >> 2] = ChipAnswers ? _chip.ReadWord(address) : 0xFFFFu;
                    return 0;
                case 0x04: // READ_ID
                    _mailbox[DataTwoWord >> 2] = ChipAnswers ? _chip.ReadWord(MBReadMemory(I2cRegisterWord)) : 0xFFFFu;
                    return 0;
                case 0x05: // WRITE_BYTE
                    if (ChipAnswers)
                        _chip.Registers[address & 0xFF] = (byte)MBReadMemory(DataWord);
                    return 0;
                case 0x0A: // WRITE_WORD
                    if (ChipAnswers)
                        _chip.WriteWord(address, MBReadMemory(DataWord));
                    return 0;
                // The OTP commands take the image staged in DRAM: 4 configuration bytes, the mask,
                // then the user images.
                case 0x10: // PROG_CNFG_OTP
                    return Passed(ChipAnswers && _chip.ProgramConfig(MBReadDRAM(DramBuffer, 4)));
                case 0x11: // PROG_USER_OTP
                    return Passed(ChipAnswers && _chip.ProgramUser(address, UserImageInDram(address), MaskInDram()));
                case 0x12: // VERIFY_CNFG_OTP
                    return Passed(ChipAnswers && _chip.VerifyConfig(MBReadDRAM(DramBuffer, 4)));
                case 0x13: // VERIFY_USER_OTP
                    return Passed(ChipAnswers && _chip.VerifyUser(address, UserImageInDram(address), MaskInDram()));
                case 0x14: // READ_CNFG_OTP
                    if (!ChipAnswers)
                        return StatusFail;
                    MBWriteDRAM(_chip.ConfigSection, 0, DramBuffer, 4);
                    return 0;
                case 0x15: // READ_USER_OTP
                    if (!ChipAnswers)
                        return StatusFail;
                    MBWriteDRAM(_chip.UserImages[address], 0, DramBuffer, (int)Irps5401Chip.UserImageSize);
                    return 0;
                default:
                    return StatusUnknownCommand;
            }
        }

        private static uint Passed(bool passed) => passed ? 0 : StatusFail;

        private byte[] MaskInDram() => MBReadDRAM(DramBuffer + 4, (int)Irps5401Chip.UserImageSize);

        private byte[] UserImageInDram(uint image) =>
            MBReadDRAM(DramBuffer + 4 + (image + 1) * Irps5401Chip.UserImageSize, (int)Irps5401Chip.UserImageSize);
    }
}
