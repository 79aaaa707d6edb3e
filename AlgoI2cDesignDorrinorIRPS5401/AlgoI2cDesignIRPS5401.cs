/*
 * Drives a firmware program through a mailbox of 32-bit words reached by offset through the shared
 * _api object. Each operation writes its operands to fixed offsets, then writes a command code to
 * the command word, and then polls. WaitCommandExecution first waits for the command word to read
 * back 0, then waits for the status word to settle. The OTP methods then poll the status word
 * again until it reads exactly 0, and on failure they log the diagnostic words the firmware left
 * behind. All calls share the same operand, command and status words with no locking, so one
 * operation must finish before the next begins.
 */
using AlgoBase;
using AlgoPhy;
using DataIO.Logger;
using System;
using System.Threading;

namespace AlgoI2cDesignDorrinorIRPS5401
{
   

    /// <summary>
    /// Wraps one mailbox behind the IMicroBlaze interface. Every method is blocking: it returns
    /// only after its polling loops end, either with a result or because they ran out of attempts.
    /// </summary>
    public class AlgoI2cDesignIRPS5401 : IMicroBlaze
    {
        /// <summary>
        /// Sits at 1 MiB (0x10_0000 = 1,048,576 bytes).
        /// </summary>
        public const uint MB_DRAM_BUFFER_OFFSET = 0x10_0000;



        /// <summary>
        /// Every register access goes through this object. MBWriteMemory takes the value first and
        /// the offset second, so MBWriteMemory(MbCommands.INIT, MbRegister.MB_COMMAND_WORD) puts
        /// 0x01 at offset 0x00.
        /// </summary>
        private readonly VhdlMB3_V03Api _api;
        /// <summary>
        /// Static, so every instance writes to the same class logger. Only the failure branches of
        /// the OTP methods use it.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

       


        /// <summary>
        /// Keeps the given api for all later mailbox traffic. Nothing is sent to the hardware here;
        /// SetupInterface does the first exchange.
        /// </summary>
        public AlgoI2cDesignIRPS5401(VhdlMB3_V03Api api)
        {
            _api = api;

        }

        /// <summary>
        /// Returns the byte array stored in the project resources under this name, without copying
        /// or checking it.
        /// </summary>
        public byte[] GetByteCode()
        {
            return AlgoI2cDesignDorrinorIRPS5401.Properties.Resources.VitisI2cDesignIRPS5401;
        }

        /// <summary>
        /// Offsets of the mailbox words, relative to the base that _api addresses. The register
        /// offsets advance in 4-byte steps from 0x00 to 0x44, one 32-bit word each.
        /// </summary>
        public class MbRegister
        {


            // Register Offsets 
            public const uint MB_STATUS_WORD = 0x00;
            public const uint MB_COMMAND_WORD = 0x04;
            public const uint MB_I2C_REGISTER = 0x08;
            public const uint MB_DATA_LENGTH = 0x0C;
            public const uint MB_ADDRESS = 0x10;
            public const uint MB_DATA = 0x14;

            public const uint MB_PARAM_A = 0x18;
            public const uint MB_PARAM_B = 0x1C;
            public const uint MB_PARAM_C = 0x20;
            public const uint MB_PARAM_D = 0x24;
            public const uint MB_PARAM_E = 0x28;
            public const uint MB_PARAM_F = 0x2C;

            /// <summary>
            /// These four words carry diagnostics. Several methods preset them to 0xCCCCCCCC before
            /// posting a command, so a logged value that differs from that pattern was written
            /// during the current command.
            /// </summary>
            public const uint MB_DATA_ONE = 0x30;
            public const uint MB_DATA_TWO = 0x34;
            public const uint MB_DATA_THREE = 0x38;
            public const uint MB_DATA_FOUR = 0x3C;

            public const uint MB_LINE_COUNT = 0x40;
            public const uint MB_L_COUNTER = 0x44;

            /// <summary>
            /// Fixed 32-bit constants kept with the register map.
            /// </summary>
            public const uint HS_CODE1 = 0x1200_4D0A;
            public const uint HS_CODE2 = 0x6702_7955;

            public const uint MB_FILE_DRAM_BUFF_ADDR = 0x3E20_0000;




        }


        /// <summary>
        /// Command codes written to MB_COMMAND_WORD. Once a code is taken up, the command word
        /// reads back as 0, and WaitCommandExecution relies on that.
        /// </summary>
        private class MbCommands
        {
            public const uint INIT = 0x01;
            public const uint SET_ADDR = 0x02;
            public const uint READ_BYTE = 0x03;
            public const uint READ_ID = 0x04;
            public const uint WRITE_BYTE = 0x05;
            public const uint CHECK_ERRORS = 0x08;
            public const uint DELAY_MS = 0x09;
            public const uint WRITE_WORD = 0x0A;
            public const uint READ_WORD = 0x0B;
            public const uint PROG_CNFG_OTP = 0x10;
            public const uint PROG_USER_OTP = 0x11;
            public const uint VERIFY_CNFG_OTP = 0x12;
            public const uint VERIFY_USER_OTP = 0x13;
            public const uint READ_CNFG_OTP = 0x14;
            public const uint READ_USER_OTP = 0x15;

        }

        /// <summary>
        /// Values the status word may carry. STATUS_OK matches the 0 that every polling loop in
        /// this class treats as success.
        /// </summary>
        public enum MbStatusCodes : uint
        {
            STATUS_OK = 0x00,
            STATUS_INVALID = 0xEE00_0000,
            STATUS_BUFFER_SIZE_ERROR = 0xEF00_0000,
            STATUS_INIT_ERROR = 0xFF00_0000,
            STATUS_UNKNOWN_CMD_ERROR = 0xDEAD_BEEF

        }


        /// <summary>
        /// Runs in two phases. First it polls the command word up to timeout times, with at least 1
        /// ms sleep between reads. If the command word never reaches 0, it returns the last
        /// command-word value, so a stuck INIT returns 0x01. Otherwise it polls the status word up
        /// to 1000 times and stops on either 0 or 1. With the default timeout of 100, the wait
        /// lasts at least 100 ms plus 1000 ms before it gives up.
        /// </summary>
        private uint WaitCommandExecution(int timeout = 100)
        {
            uint status = 1;
            for (int i = 0; i < timeout; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);
                if (status == 0)
                    break;
                Thread.Sleep(1);
            }

            // A nonzero command word here means the command was never taken up, so the status word
            // is not read at all.
            if (status != 0)
                return status;

            for (int i = 0; i < 1000; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                // Both 0 and 1 end this loop. Callers that need completion poll again until they
                // see 0.
                if (status == 0 || status == 1)
                    break;
                Thread.Sleep(1);
            }

            return status;
        }



        /// <summary>
        /// Returns true whenever WaitCommandExecution ends with a nonzero value. That includes a
        /// status of 1 and a command word that never cleared. A status of 0 gives false.
        /// </summary>
        public bool SetupInterface()
        {
            _api.MBWriteMemory(MbCommands.INIT, MbRegister.MB_COMMAND_WORD);
            var status = WaitCommandExecution();
            return (status != 0);
        }

      


        /// <summary>
        /// The address goes in before the command code, so it is already in place when the command
        /// word is written. The wait result is discarded, and MB_DATA is read even if the command
        /// timed out.
        /// </summary>
        public uint ReadByte(uint address)
        {
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.READ_BYTE, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();
            return _api.MBReadMemory(MbRegister.MB_DATA);
        }

        /// <summary>
        /// Follows the same sequence as ReadByte, but posts READ_WORD. MB_DATA is still returned
        /// whatever the wait reported.
        /// </summary>
        public uint ReadWord(uint address)
        {
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);    
            _api.MBWriteMemory(MbCommands.READ_WORD, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();
            return _api.MBReadMemory(MbRegister.MB_DATA);
        }

        /// <summary>
        /// Passes the delay length in MB_PARAM_A. The result of WaitCommandExecution is
        /// overwritten: if the wait ends with status 1, this loop keeps reading until it sees 0,
        /// for up to 5000 reads with at least 1 ms between them. The value returned is the last
        /// status read, so 0 means done.
        /// </summary>
        public uint DelayMs(uint delayms)
        {

            _api.MBWriteMemory(delayms, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.DELAY_MS, MbRegister.MB_COMMAND_WORD);

            var status = this.WaitCommandExecution();
            for (int i = 0; i < 5000; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (status == 0)
                    break;

                Thread.Sleep(1);
            }
            return status;



        }

        



        /// <summary>
        /// Writes the address and data before the command code. Returns the raw result of
        /// WaitCommandExecution, so either 0 or 1 can come back from a command that was taken up.
        /// </summary>
        public uint WriteByte(uint address, uint data)
        {
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(data, MbRegister.MB_DATA);
            _api.MBWriteMemory(MbCommands.WRITE_BYTE, MbRegister.MB_COMMAND_WORD);

            return this.WaitCommandExecution();
        }


        /// <summary>
        /// Identical to WriteByte except that the command code is WRITE_WORD.
        /// </summary>
        public uint WriteWord(uint address, uint data)
        {
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(data, MbRegister.MB_DATA);
            _api.MBWriteMemory(MbCommands.WRITE_WORD, MbRegister.MB_COMMAND_WORD);

            return this.WaitCommandExecution();
        }

        /// <summary>
        /// The initial ResponseString is always replaced before return: "pass" when the status
        /// reaches 0, otherwise "fail".
        /// </summary>
        public MbApiResponse ProgramConfigOTP()
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = false,
                ResponseString = "Program config otp operation in progress"
            };

            // Only DATA_ONE and DATA_THREE are preset. DATA_TWO and DATA_FOUR are logged on
            // failure without a preset, so they may still hold values from an earlier command.
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_ONE);
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_THREE);
            _api.MBWriteMemory(MbCommands.PROG_CNFG_OTP, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();

            // Waits at most 100 polls with 10 ms sleeps, at least about 1 s. A status of 1 left by
            // WaitCommandExecution keeps this loop running.
            for (int i = 0; i < 100; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

                if (status == 0)
                    break;

                Thread.Sleep(10);
            }

            if (status == 0)
            {   
                resp.ResponseString = "pass";
                resp.Fail = false;
              
            }
            else
            {
                // Runs only after the status never reached 0. It logs the last status together
                // with each diagnostic word, in a fixed order, at Info level.
                var rdreg = _api.MBReadMemory(MbRegister.MB_DATA_ONE);
                Logger.Info(" ProgramConfigOTP status 0x{0:X}, next config pp 56[4:0]: 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_TWO);
                Logger.Info(" ProgramConfigOTP status 0x{0:X}, check trim password 0x6C[1] : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_THREE);
                Logger.Info(" ProgramConfigOTP status 0x{0:X}, WaitDone 89[7] : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_FOUR);
                Logger.Info(" ProgramConfigOTP status 0x{0:X}, CheckCrc 52[6:4] : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_A);
                Logger.Info(" ProgramConfigOTP status 0x{0:X}, MB_PARAM_A : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_B);
                Logger.Info(" ProgramConfigOTP status 0x{0:X}, MB_PARAM_B : 0x{1:X}", status, rdreg);

                resp.ResponseString = "fail";
                resp.Fail = true;
            }

            return resp;
        }

        /// <summary>
        /// The image number travels in MB_ADDRESS, not in a separate parameter word. This method
        /// allows the longest wait of the OTP writes: 1000 polls with 10 ms sleeps, at least about
        /// 10 s.
        /// </summary>
        public MbApiResponse ProgramUserOTP(uint imagenumber)
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = false,
                ResponseString = "Program user otp operation in progress"
            };

            // DATA_ONE through DATA_THREE are preset, but DATA_FOUR is not, so only the first
            // three logged words are known to come from this command.
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_ONE);
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_TWO);
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_THREE);
            _api.MBWriteMemory(imagenumber, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.PROG_USER_OTP, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();

            for (int i = 0; i < 1000; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

                if (status == 0)
                    break;

                Thread.Sleep(10);
            }

            if (status == 0)
            {   
                resp.ResponseString = "pass";
                resp.Fail = false;
              
            }
            else
            {
                // On failure, dumps all four DATA words and PARAM_A through PARAM_E, nine reads in
                // all. Each one is tagged with the last status read.
                var rdreg = _api.MBReadMemory(MbRegister.MB_DATA_ONE);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, next user pp : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_TWO);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, check trim password : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_THREE);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, WaitDone : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_FOUR);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, CheckCrc : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_A);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, program data : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_B);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, addr : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, imageoffset : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, nextpp1 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_E);
                Logger.Info(" ProgramUserOTP status 0x{0:X}, nextpp : 0x{1:X}", status, rdreg);

                resp.ResponseString = "fail";
                resp.Fail = true;
            }

            return resp;
        }

        /// <summary>
        /// Presets DATA_THREE and DATA_FOUR, which are the first two words the failure branch logs.
        /// It polls only 300 times with 1 ms sleeps, much shorter than the other OTP operations.
        /// </summary>
        public MbApiResponse VerifyConfigOTP(uint imagenumber)
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = false,
                ResponseString = "Verify config otp operation in progress"
            };

            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_THREE);
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_FOUR);
            _api.MBWriteMemory(imagenumber, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.VERIFY_CNFG_OTP, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();

            for (int i = 0; i < 300; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

                if (status == 0)
                    break;

                Thread.Sleep(1);
            }

            if (status == 0)
            {   
                resp.ResponseString = "pass";
                resp.Fail = false;
              
            }
            else
            {
                // PARAM_A to PARAM_D are logged as pairs of read and expected words, so a mismatch
                // can be seen in the log.
                var rdreg = _api.MBReadMemory(MbRegister.MB_DATA_THREE);
                Logger.Info(" VerifyConfigOTP status 0x{0:X}, WaitDone : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_FOUR);
                Logger.Info(" VerifyConfigOTP status 0x{0:X}, CheckCrc : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_A);
                Logger.Info(" VerifyConfigOTP status 0x{0:X}, ReadWord0 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_B);
                Logger.Info(" VerifyConfigOTP status 0x{0:X}, ExpWord0 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                Logger.Info(" VerifyConfigOTP status 0x{0:X}, ReadWord1 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                Logger.Info(" VerifyConfigOTP status 0x{0:X}, ExpWord1 : 0x{1:X}", status, rdreg);



                resp.ResponseString = "fail";
                resp.Fail = true;
            }

            return resp;
        }


        /// <summary>
        /// Posts READ_CNFG_OTP with the image number but presets no words and logs nothing on
        /// failure. The caller gets only pass or fail, and no data is read back here.
        /// </summary>
        public MbApiResponse ReadConfigOTP(uint imagenumber)
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = false,
                ResponseString = "Verify config otp operation in progress"
            };


            _api.MBWriteMemory(imagenumber, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.READ_CNFG_OTP, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();

            for (int i = 0; i < 300; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

                if (status == 0)
                    break;

                Thread.Sleep(1);
            }

            if (status == 0)
            {   
                resp.ResponseString = "pass";
                resp.Fail = false;
              
            }
            else
            {
                resp.ResponseString = "fail";
                resp.Fail = true;
            }

            return resp;
        }


        /// <summary>
        /// Uses the same preset and polling pattern as ProgramUserOTP, up to 1000 polls with 10 ms
        /// sleeps. On failure it logs DATA_THREE, DATA_FOUR and PARAM_A to PARAM_E.
        /// </summary>
        public MbApiResponse VerifyUserOTP(uint imagenumber)
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = false,
                ResponseString = "Verify user otp operation in progress"
            };

            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_THREE);
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_FOUR);
            _api.MBWriteMemory(imagenumber, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.VERIFY_USER_OTP, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();

            for (int i = 0; i < 1000; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

                if (status == 0)
                    break;

                Thread.Sleep(10);
            }

            if (status == 0)
            {   
                resp.ResponseString = "pass";
                resp.Fail = false;
              
            }
            else
            {
                var rdreg = _api.MBReadMemory(MbRegister.MB_DATA_THREE);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, WaitDone : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_FOUR);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, CheckCrc : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_A);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, ReadWord0 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_B);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, ExpWord0 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, addr : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, imageoffset : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_E);
                Logger.Info(" VerifyUserOTP status 0x{0:X}, mask : 0x{1:X}", status, rdreg);

                resp.ResponseString = "fail";
                resp.Fail = true;
            }

            return resp;
        }

        /// <summary>
        /// Posts READ_USER_OTP with the image number and treats the result like VerifyUserOTP. No
        /// read data is returned, only pass or fail.
        /// </summary>
        public MbApiResponse ReadUserOTP(uint imagenumber)
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = false,
                ResponseString = "Read user otp operation in progress"
            };

            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_THREE);
            _api.MBWriteMemory(0xccccccccu, MbRegister.MB_DATA_FOUR);
            _api.MBWriteMemory(imagenumber, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.READ_USER_OTP, MbRegister.MB_COMMAND_WORD);

            this.WaitCommandExecution();

            for (int i = 0; i < 1000; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);

                if (status == 0)
                    break;

                Thread.Sleep(10);
            }

            if (status == 0)
            {   
                resp.ResponseString = "pass";
                resp.Fail = false;
              
            }
            else
            {
                var rdreg = _api.MBReadMemory(MbRegister.MB_DATA_THREE);
                Logger.Info(" ReadUserOTP status 0x{0:X}, WaitDone : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_DATA_FOUR);
                Logger.Info(" ReadUserOTP status 0x{0:X}, CheckCrc : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_A);
                Logger.Info(" ReadUserOTP status 0x{0:X}, ReadWord0 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_B);
                Logger.Info(" ReadUserOTP status 0x{0:X}, ExpWord0 : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                Logger.Info(" ReadUserOTP status 0x{0:X}, addr : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                Logger.Info(" ReadUserOTP status 0x{0:X}, imageoffset : 0x{1:X}", status, rdreg);

                rdreg = _api.MBReadMemory(MbRegister.MB_PARAM_E);
                Logger.Info(" ReadUserOTP status 0x{0:X}, mask : 0x{1:X}", status, rdreg);

                resp.ResponseString = "fail";
                resp.Fail = true;
            }

            return resp;
        }


        /// <summary>
        /// Posts no command. It only polls the status word, so it assumes an operation was started
        /// elsewhere. Fail starts as true and is cleared only when a poll reads 0. Otherwise the
        /// loop gives up after 1000 polls, at least about 10 s.
        /// </summary>
        public MbApiResponse WaitBlockDma()
        {
            uint status = 0;
            var resp = new MbApiResponse
            {
                Fail = true,
                ResponseString = "DMA Operation in Progress"
            };

            for (int i = 0; i < 1000; i++)
            {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (status == 0)
                {
                    resp.ResponseString = "pass";
                    resp.Fail = false;
                    break;
                }

                Thread.Sleep(10);
            }

            // Builds the failure text from three diagnostic words. The format puts the DATA_FOUR
            // value first as the index, then DATA_THREE as Rx and PARAM_A as Tx, with the status
            // last.
            if (status != 0)
            {
                uint rxdma = _api.MBReadMemory(MbRegister.MB_DATA_THREE);
                uint index = _api.MBReadMemory(MbRegister.MB_DATA_FOUR);
                uint txdma = _api.MBReadMemory(MbRegister.MB_PARAM_A);
                resp.ResponseString = string.Format(" WaitBlockDMA Failed at {0:X}: Rx: 0x{1:X8}, Tx: 0x{2:X8}, status: 0x{3:X8} ",
                                                       index, rxdma, txdma, status);
                resp.Fail = true;
            }

            return resp;
        }




        /// <summary>
        /// Sends the register number in MB_I2C_REGISTER and posts READ_ID. chipValue is always
        /// filled from MB_DATA_TWO, even when the wait failed. The return value is true whenever
        /// the wait result is nonzero.
        /// </summary>
        public bool ReadId(out uint chipValue, uint register)
        {
            _api.MBWriteMemory(register, MbRegister.MB_I2C_REGISTER);
            _api.MBWriteMemory(MbCommands.READ_ID, MbRegister.MB_COMMAND_WORD);

            var status = this.WaitCommandExecution();
            chipValue = _api.MBReadMemory(MbRegister.MB_DATA_TWO);

            return (status != 0);
        }




    }
}
