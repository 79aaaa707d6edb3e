using System;
using DataIO.LumenX.Message.Driver.Device;
using AlgoI2cDesignDorrinorIRPS5401;

namespace AlgoInfIRPS5401
{
    [Serializable]
    public class AlgoIRPS5401Parameters
    {
        public AlgoIRPS5401Parameters()
        {
            AlgoRef = null;         //parent
            IsDebug = false;
            DutId = 0;
            JobProcess = 0;
            AlgoI2CDesignIRPS5401 = null;
        }
        /// <summary>
        /// Link to the algo.
        /// </summary>
        public AlgoIRPS5401 AlgoRef { get; set; }

        /// <summary>
        /// Indicates in Debug mode.
        /// </summary>
        public bool IsDebug { get; set; }

        /// <summary>
        /// Indicates the pin number.
        /// </summary>
        public int DutId { get; set; }

        /// <summary>
        /// Indicates the job process.
        /// </summary>
        public int JobProcess { get; set; }  // -1 = not defined, 0 = burn, 3 = verify only, 

        /// <summary>
        /// A public field shared by every operation, so all of them drive the same I2C design
        /// instance.
        /// </summary>
        public AlgoI2cDesignIRPS5401 AlgoI2CDesignIRPS5401;

        /// <summary>
        /// Built from ChipId in Init and compared with register 0xFC. It is separate from the
        /// algo's DeviceId, which only feeds the driver ID.
        /// </summary>
        public uint DeviceId { get; set; }
        public uint MfgId { get; set; }

        public uint SCPADAddr { get; set; }
    }
}
