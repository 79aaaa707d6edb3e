/*
 * Pre-region operation placed at the head of every queue that ConstructOperationQueue builds. It
 * reloads the byte code, redoes the startup handshake and I2C setup, then checks the product ID
 * and that both OTP programming counters still have a free slot. Each failed check throws a
 * ViperException with ErrorCodes.MaterProgramError. It reports itself as not optional, not
 * modifying the device and not serial, and its data hooks all return null.
 */
using System.Collections.Generic;
using ViperExceptions;
using AlgoPhy;
using DataIO.LumenX.Message.Driver.BitPacking;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using System;
using AlgoFoundation;

namespace AlgoInfIRPS5401
{
    /// <summary>
    /// Operation to check the device ids
    /// </summary>
    [Serializable]
    public class AlgoIRPS5401IdCheck : IRun, IOperation
    {
        private readonly VhdlMB3_V03Api _api;
        private bool _enabled;
        private AlgoIRPS5401Parameters _params;
        private AlgoIRPS5401Data _data;

        public AlgoIRPS5401IdCheck(VhdlMB3_V03Api api, AlgoIRPS5401Parameters param, AlgoIRPS5401Data data)
        {
            // Starts enabled; the Enabled setter can change it later.
            _enabled = true;
            _api = api;
            _params = param;
            _data = data;
        }

        #region IOperation Members

        public void Run()
        {
            AlgoBase.MicroBlazeHandler.LoadByteCode(_params.AlgoI2CDesignIRPS5401, _api);
            _data.HandshakeWithMbCodeAtStartup();

            _params.AlgoI2CDesignIRPS5401.SetupInterface();

            uint devId = _params.AlgoI2CDesignIRPS5401.ReadWord(0xFC);
            Logger.Info(" product_id - 0xFC - chip Value = 0x{0:X}", devId);
            // Compared with the id Init derives from ChipId, not with the DeviceId attribute.
            if (devId != _params.DeviceId)
            
                throw new ViperException(ErrorCodes.MaterProgramError,
                    string.Format(" Device ID Check failed - From Chip: 0x{0:X} - Expected ID: 0x{1:X} ", devId, _params.DeviceId));

            // Get first valid data bytes
            uint tryCnt = _data.GetNextCnfgSectionProgPoint();
            // The pointer is a count of set bits in a five-bit field, so 5 means every
            // configuration write cycle is used up.
            if (tryCnt >= 0x5)
            {
                throw new ViperException(ErrorCodes.MaterProgramError,
                    string.Format(" Next CNFG section programming pointer {0}, it should be samller than 5.", tryCnt));
            }
            tryCnt = _data.GetNextUserSectionProgPoint();
            var maxNum = _data.GetMaxUserImageNumber();
            // The user limit comes from the device itself: with a maximum of 26 and 26 bits
            // already set, the check throws.
            if (tryCnt >= maxNum)
            {
                throw new ViperException(ErrorCodes.MaterProgramError,
                    string.Format(" Next USER section programming pointer {0}, it should be samller than {1}.", tryCnt, maxNum));
            }

        }

        #endregion

        #region IUnique Members

        public bool Optional
        {
            get { return false; }
        }

        #endregion

        #region IEnumerable Members

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        #endregion

        #region IName Members

        public string Name
        {
            get { return "ID Check"; }
        }

        #endregion

        #region IValidation Members

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            // if returns false, then 'this algorithm' has passed the test - no errors added
            return false;
        }

        #endregion

        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #region private members

        protected static readonly DataIO.Logger.DAIOLogger Logger
            = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

        #endregion //private members
    }
}
