/*
 * Shared helper used by the algo, the ID check and the program-memory operation. After Init stores
 * the MB3 API and parameter object, it runs the startup handshake with the MicroBlaze byte code,
 * reads the device's programming counters over I2C, and parses ASCII-hex data streams into byte
 * lines. The counter getters reduce a bit field to a count of set bits, so the number of used
 * slots serves as the pointer to the next free one. The remaining members format buffers and
 * status words for the log and compute a checksum over word arrays.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using System.Text;
using AlgoPhy;
using AlgoFoundation;
using System;

namespace AlgoInfIRPS5401
{
    
    public class AlgoIRPS5401Data
    {
        /// <summary>
        /// Back-reference to the owning algo, set only by the one-argument constructor.
        /// </summary>
        public AlgoIRPS5401 Ref;

        private VhdlMB3_V03Api _api;

        private AlgoIRPS5401Parameters _params;

        public AlgoIRPS5401Data() { }

        public AlgoIRPS5401Data(AlgoIRPS5401 classRef)
        {
            Ref = classRef;
        }

        /// <summary>
        /// Must run before any hardware method here, since until then _api and _params are null.
        /// </summary>
        public void Init(VhdlMB3_V03Api api, AlgoIRPS5401Parameters parameter)
        {
            _api = api;
            _params = parameter;
        }

        public void HandshakeWithMbCodeAtStartup()
        {
            // Read once before polling; its value is replaced by the first poll below.
            uint reg = _api.MBReadMemory(0x14);  //GET_TOKEN
            // Polls mailbox word 0 up to ten times with no delay between reads, stopping at the
            // first match with the start-up value.
            for (int i = 0; i < 10; i++)
            {
                reg = _api.MBReadMemory(0 << 2);    // HANDSHAKE_REGISTER

                if (reg == 0x120055AA)
                    break;
            }
            if (reg != 0x120055AA)
            {
                throw new ViperException(ErrorCodes.DriverUnknwn, " MB - ByteCode did not start up. ");
            }
            // Once the byte code has started, writing 0x4 to word 0xF asks for the second reply,
            // which is polled the same way. If either poll runs out, a ViperException is thrown.
            _api.MBWriteMemory(0xF, 0x4u);   //REQ_NO_ERR
            for (int i = 0; i < 10; i++)
            {
                reg = _api.MBReadMemory(0 << 2);
                if (reg == 0x6700AA55)
                    break;
            }
            if (reg != 0x6700AA55)
            {
                throw new ViperException(ErrorCodes.DriverUnknwn, " MB - ByteCode did not react to first initial handshake. ");
            }            
        }
        public string ConvertByteToString(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buffer)
            {
                // Each byte gets a leading space, so {0x0A, 0xFF} becomes " 0A FF".
                sb.Append(string.Format(" {0:X2}", b));
            }
            return sb.ToString();
        }
        public void WriteBufferToLogFile(string startText, byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(startText);
            // A null buffer logs only startText. GetDataBuffers relies on this when fewer than
            // three lines were parsed.
            if (buffer != null)
            {
                foreach (var b in buffer)
                {
                    sb.Append(string.Format("{0:X2} ", b));
                }
            }
            Logger.Info(sb.ToString());

        }

        #region Help Function
        public string ReturnStatus(uint value)
        {
            string status="";
            // A clear bit 0 means failure, while set bits 4, 6 and 8 each add text. For example,
            // 0x0041 yields "bit6, post CRC error, " and 0 yields "Programming failed, ".
            if ((value & 0x0001) == 0x0000) status += "Programming failed, ";
            if ((value & 0x0010) == 0x0010) status += "bit4, pre CRC error, ";
            if ((value & 0x0040) == 0x0040) status += "bit6, post CRC error, "; 
            if ((value & 0x0100) == 0x0100) status += "bit8, more configs in file ";
            return status;

        }
        public void WriteBufferToLogFile(string startText, UInt16[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(startText);
            if (buffer != null)
            {
                foreach (var b in buffer)
                {
                    // Each word is printed as four hex digits followed by a space.
                    sb.Append(string.Format("{0:X4} ", b));
                }
            }
            Logger.Info(sb.ToString());
        }
        #endregion

        // char array to byte array
        public void GetDataBuffers(ref List<byte[]> islDataBytes, IList<MemoryRange> memoryRanges)
        {
            foreach (var memRange in memoryRanges)
            {
                Logger.Info("Range: Region:{0}, StartAddress:0x{1:X}, Length:0x{2:X} ",
                        memRange.MemoryRegionIndex, memRange.StartByteOffset, memRange.ByteLength);
                Logger.Info("UserDataStream: Length:0x{0:X} ",
                        memRange.UserDataStream.Length);
                foreach (MemorySubRange subRange in memRange.SubRangeIndexes)
                {
                    Logger.Info("SubRange: Region:{0}, StartAddress:0x{1:X}, Length:0x{2:X} ",
                            subRange.MemoryRegionIndex, subRange.StartByteOffset, subRange.ByteLength);
                }
            }
            Logger.Info("Range Info: Range Count:{0} ", memoryRanges.Count);
            // Only support one Range
            if (memoryRanges.Count > 0)
            {
                memoryRanges[0].UserDataStream.Position = 0;
                byte[] bArray;
                // Disposing the BinaryReader also closes UserDataStream, so the stream cannot be
                // read again afterwards.
                using (BinaryReader bReader = new BinaryReader(memoryRanges[0].UserDataStream))
                {
                    bArray = bReader.ReadBytes((Int32)memoryRanges[0].UserDataStream.Length);
                }
                Logger.Info("bArray: Length:0x{0:X} ", bArray.Length);

                // Holds the line being assembled. A line may carry at most 0x20 bytes (64 hex
                // characters) before the index runs past this array.
                byte[] temByte = new byte[0x20];
                int temByteIdx = 0;
                // Steps two characters at a time, so the text must have even length and each CR LF
                // must start at an even offset. For example, "1A2B\r\n" produces the line {0x1A,
                // 0x2B}.
                for (int bidx = 0; bidx < bArray.Length; bidx += 2) {
                    byte b1 = bArray[bidx];
                    byte b2 = bArray[bidx + 1];
                    if ((b1 == 0x0D) && (b2 == 0x0A)) {
                        // Empty lines are dropped. Text after the last CR LF is never added,
                        // because only a CR LF flushes a line.
                        if (temByteIdx != 0) {
                            islDataBytes.Add(new byte[temByteIdx]);
                            Array.Copy(temByte, 0, islDataBytes[islDataBytes.Count - 1], 0, temByteIdx);
                        }
                        temByteIdx = 0;
                    } else {
                        // The first character supplies the high nibble and the second the low
                        // nibble.
                        temByte[temByteIdx] = (byte)(TranslateByte(b1) << 4);
                        temByte[temByteIdx] += TranslateByte(b2);
                        temByteIdx += 1;
                    }
                }

            }


            WriteBufferToLogFile("0: ", islDataBytes.ElementAtOrDefault(0));
            WriteBufferToLogFile("1: ", islDataBytes.ElementAtOrDefault(1));
            WriteBufferToLogFile("2: ", islDataBytes.ElementAtOrDefault(2));


        }

        /// <summary>
        /// Expects at least 1024 words in the first array and four in the second.
        /// </summary>
        public string CalculateChecksum(ref List<ushort[]> pic16FDataBytes, bool hasTwoConfigRegisters)
        {
            int mainSectionCDGen2_Cs = 0;

            UInt32 overallCs = 0;

            for (int i = 0; i < 1024; ++i)
            {
                // Adds the low 14 bits of each of the first 1024 words.
                mainSectionCDGen2_Cs += 0X3FFF & pic16FDataBytes[0][i];
            }

            int configSectionCSGen2_Cs = 0;
            for (int i = 0; i < 4; ++i)
            {
                // Packs the low nibble of four words into 16 bits, first word highest: {1, 2, 3,
                // 4} gives 0x1234.
                configSectionCSGen2_Cs += (pic16FDataBytes[1][i] & 0XF);
                if (i < 3)
                    configSectionCSGen2_Cs <<= 4;
            }
            overallCs = (UInt32)(mainSectionCDGen2_Cs + configSectionCSGen2_Cs);
            Logger.Info("Overall CS: 0x{0:X} ", overallCs);

            // Formatted as eight uppercase hex digits, so 0x0001ABCD becomes "0001ABCD".
            return (overallCs.ToString("X8"));
        }

        #region private functions

        private byte TranslateByte(byte value)
        {
            // Maps '0'..'9' to 0..9 and 'A'..'F' to 10..15. Input must be uppercase, since 'a'
            // (0x61) would give 0x2A.
            return (byte)(value < 0x40 ? (value - 0x30) : (value - 0x37));
        }

        public uint GetNextCnfgSectionProgPoint()
        {
            uint status = 0;
            // Only the low five bits of register 0x56 count, so the result ranges from 0 to 5;
            // 0x07 gives 3.
            uint reg56Rd = _params.AlgoI2CDesignIRPS5401.ReadByte(0x56) & 0x1F;

            for (int i = 0; i < 5; i++)
                status += ((reg56Rd >> i) & 0x1);
            Logger.Info(" [0x56] = 0x{0:X}, NextCnfgSectionPP = 0x{1:X}",
                reg56Rd, status);

            return status;
        }

        public uint GetNextUserSectionProgPoint()
        {
            uint status = 0;
            _params.AlgoI2CDesignIRPS5401.WriteByte(0xFF, 0x00);

            // The two words form a 32-bit field with msb in the upper half. The count of its set
            // bits (0 to 32) is the next user image slot; msb 0 and lsb 0x000F give 4.
            uint msb = _params.AlgoI2CDesignIRPS5401.ReadWord(0x58);
            uint lsb = _params.AlgoI2CDesignIRPS5401.ReadWord(0x5A);
            uint reg58_5A_Rd = msb << 16 | lsb;

            for (int i = 0; i < 32; i++)
                status += ((reg58_5A_Rd >> i) & 0x1);
            Logger.Info(" [0x58] = 0x{0:X}, [0x5A] = 0x{1:X}, UserSectionPP = 0x{2:X}",
                msb, lsb, status);

            return status;
        }

        public uint GetCnfgImageProgrammedNumber()
        {
            uint status = 0;
            // Same count as GetNextCnfgSectionProgPoint but read as a word. Only the low five bits
            // matter, so the result matches.
            uint reg56Rd = _params.AlgoI2CDesignIRPS5401.ReadWord(0x56) & 0x1F;
            for (int i = 0; i < 5; i++)
                status += ((reg56Rd >> i) & 0x1);
            Logger.Info(" [0x56] = 0x{0:X}, Cnfg Image has Programmed Number = 0x{1:X}",
                reg56Rd, status);

            return status;
        }

        public uint GetMaxUserImageNumber()
        {
            uint status;
            status = _params.AlgoI2CDesignIRPS5401.ReadWord(0x56);
            // Uses bits 8 to 12 of the same register, so a word of 0x1A00 gives 26.
            status = (status >> 8) & 0x1F; 
            Logger.Info(" Max User Image can be Programmed = 0x{0:X}", status);

            return status;

        }

        public uint GetUserPasswordCorrect()
        {
            _params.AlgoI2CDesignIRPS5401.WriteByte(0xFF, 0x00);

            uint status;
            // Bit 1 of register 0x6C. When it is 0, 0xA55A is written to 0x8A, but the value
            // returned is still the one read before that write.
            status = (_params.AlgoI2CDesignIRPS5401.ReadWord(0x6C) >> 1) & 0x1;

            if (status == 0)
            {
                _params.AlgoI2CDesignIRPS5401.WriteWord(0x8A, 0xA55A);
    
            }
            Logger.Info(" [0x6C] = 0x{0:X}, user_password matches user_try_password",
                status);


            return status;

        }
        public uint ReadCommand()
        {
            uint cnfgSecProPoint = GetNextCnfgSectionProgPoint();

            // The config pointer goes in the high byte and 0x41 in the low byte, so pointer 2
            // writes 0x0241 to 0x88. The WriteWord result is passed back.
            uint regValue = (cnfgSecProPoint << 8) | 0x41;

            return _params.AlgoI2CDesignIRPS5401.WriteWord(0x88, regValue);
        }
        #endregion

        protected static readonly DataIO.Logger.DAIOLogger Logger
            = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();
    }
}
