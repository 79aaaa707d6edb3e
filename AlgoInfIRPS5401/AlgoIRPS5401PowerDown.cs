/*
 * Operation that removes power from the socket. It drives the EX7, EX5, EX3 and EX4 pins low
 * first, then turns off VPP, VCC and VIO in that order and waits 50 ms. The algo runs it directly
 * at the end of DoEmptySocketTest and queues it inside the job-0 program transaction, right before
 * PowerUp. It reports ModifiesDevice as false, and its data hooks return null.
 */
using System.Collections.Generic;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.ObjectModel;
using System;

namespace AlgoInfIRPS5401
{
    /// <summary>
    /// Power down the device after program and verification.
    /// </summary>
    [Serializable]
    public class AlgoIRPS5401PowerDown : IRun, IOperation
    {
        private readonly VhdlMB3_V03Api _api;
        public bool DeviceProgrammingSuccessful { get; set; }
        private bool _enabled;
        private AlgoIRPS5401Parameters _parameters;

        public AlgoIRPS5401PowerDown(VhdlMB3_V03Api api, AlgoIRPS5401Parameters parameter)
        {
            _api = api;
            _enabled = true;
            _parameters = parameter;
        }

        #region IOperation Members
        /// <summary>
        /// Power down only code - this powers down the board after a program/erase/verify
        /// </summary>
        public void Run()
        {
            // Signals are released before any supply drops, the reverse of PowerUp, which raises
            // the supplies before asserting these pins.
            _api.SetPin("EX7", false);
            _api.SetPin("EX5", false);
            _api.SetPin("EX3", false);
            _api.SetPin("EX4", false);
            _api.VppPowerDown(); //VPP 1st OFF in PowerDown

            _api.VccPowerDown();
            _api.VioPowerDown();
            // Blocks the calling thread for 50 ms after all supplies are off.
            System.Threading.Thread.Sleep(50);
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
            get { return "Power Down"; }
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

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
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
    }
}
