/*
 * Operation that brings the socket up in a fixed order: all four control pins low, VIO then VPP
 * on, EX7 high, a 10 ms wait, VCC on, a 100 ms wait, then EX3 and EX4 high. VccVoltage and
 * VioVoltage default to 3.3 V and may be changed before Run. Unlike PowerDown, it reports
 * ModifiesDevice as true. It uses the I2C design from the parameters only for its delays.
 */
using System.Collections.Generic;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.LumenX.Message.Driver.BitPacking;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface;
using AlgoFoundation;
using System;
using DataIO.Viper.DriverInterface.Driver.MitnasTypes;

namespace AlgoInfIRPS5401
{
    /// <summary>
    /// Power up the device.
    /// </summary>
    [Serializable]
    public class AlgoIRPS5401PowerUp : IRun, IOperation
    {
        /// <summary>
        /// Typed as the MB3 interface; Init passes its VhdlMB3_V03Api instance here.
        /// </summary>
        private readonly IAlgoFpgaMB3_V03 _api;
        private AlgoIRPS5401Parameters _parameters;
        public float VccVoltage { get; set; }
        public float VioVoltage { get; set; }
        private bool _enabled = true;

        public AlgoIRPS5401PowerUp(IAlgoFpgaMB3_V03 api, AlgoIRPS5401Parameters parameter)
        {
            VccVoltage = 3.3f; // 3.3/5.0 for base; 3.3/1.8 for top/bottom, 
            VioVoltage = 3.3f; // digipot voltage range is 1.7 - 2.875.
            _api = api;
            _parameters = parameter;
        }

        #region IOperation Members

        public void Run()
        {
            // Every control pin is forced low before any supply is switched on.
            _api.SetPin("EX7", false);
            _api.SetPin("EX5", false);
            _api.SetPin("EX3", false);
            _api.SetPin("EX4", false);

            _api.ReadPin("EX1"); 

            _api.VioPowerUp(VioVoltage); // powers up 8 (VIO)
            _api.VppPowerUp(); // VPP 1st ON  in PowerUp
                _api.SetPin("EX7", true);
                // The delay goes through the I2C design, so AlgoI2CDesignIRPS5401 must already be
                // set in the parameters, as Init ensures.
                _parameters.AlgoI2CDesignIRPS5401.DelayMs(10);   
            _api.VccPowerUp(VccVoltage);
            // VCC gets 100 ms before EX3 and EX4 are driven high as the final step.
            _parameters.AlgoI2CDesignIRPS5401.DelayMs(100);
                _api.SetPin("EX3", true);
                _api.SetPin("EX4", true);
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
            get { return "Power Up"; }
        }

        #endregion

        #region IValidation Members

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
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
