// Stand-in for the programmer (the MB3 V03 FPGA design and its soft processor) with one socket.
using System;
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

    public class VhdlMB3_V03Api : IAlgoFpgaMB3_V03
    {
        public void LoadByteCode(byte[] byteCode) { }
        public void MBWriteMemory(uint data, uint address) { }
        public uint MBReadMemory(uint address) { return 0; }
        public void MBWriteDRAM(byte[] buffer, int offset, uint dramAddress, int length) { }
        public byte[] MBReadDRAM(uint dramAddress, int length) { return new byte[length]; }
        public void SetPin(string pin, bool high) { }
        public bool ReadPin(string pin) { return false; }
        public void VioPowerUp(float volts) { }
        public void VioPowerDown() { }
        public void VccPowerUp(float volts) { }
        public void VccPowerDown() { }
        public void VppPowerUp() { }
    }
}
