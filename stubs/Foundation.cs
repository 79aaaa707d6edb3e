// Stand-in for the host framework's foundation, exception and logging types.
using System;

namespace AlgoFoundation
{
    /// <summary>
    /// The programmer design version an algo is built for, e.g. "MB_3_V03".
    /// </summary>
    public class AlgoVersioning
    {
        public AlgoVersioning(string designVersion)
        {
        }
    }
}

namespace ViperExceptions
{
    public enum ErrorCodes
    {
        DriverUnknwn,
        AlgoFailure,
        AlgoEquipmBaseCommFail,
        AlgoEquipmentIdle,
        MaterProgramError,
    }

    /// <summary>
    /// A failed job; the host shows the message.
    /// </summary>
    public class ViperException : Exception
    {
        public ViperException(ErrorCodes errorCode, string message) : base(message)
        {
        }
    }
}

namespace DataIO.Logger
{
    /// <summary>
    /// Writes each log line to standard error, apart from the host's output.
    /// </summary>
    public class DAIOLogger
    {
        public void Info(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger();
        }
    }
}
