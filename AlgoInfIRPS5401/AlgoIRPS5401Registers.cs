namespace AlgoInfIRPS5401
{
    public class AlgoIRPS5401Registers
    {
        /// <summary>
        /// Size of one user image in bytes, 0x1800 = 6144. TranslateImage uses it to count
        /// images.
        /// </summary>
        public static uint DEVICE_IMAGE_REGISTERS { get { return 0x1800; } }

    }
}
