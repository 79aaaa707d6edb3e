using AlgoInfIRPS5401;
using AlgoPhy;

namespace AlgoIRPS5401Tests
{
    /// <summary>
    /// What the host does before a job: hand the algo the programmer with its socket, then Init.
    /// </summary>
    internal static class Host
    {
        public static AlgoIRPS5401 InitAlgo(Irps5401Chip chip)
        {
            var algo = new AlgoIRPS5401 { FpgaApi = new VhdlMB3_V03Api(chip) };
            algo.Init();
            return algo;
        }
    }
}
