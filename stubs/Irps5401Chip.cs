// Stand-in for the IRPS5401 in the programmer's socket: its page-0 registers and its
// one-time-programmable store, as the algo reads and programs them.
using System.Linq;
using System.Numerics;

namespace AlgoPhy
{
    public class Irps5401Chip
    {
        public const uint UserImageCount = 26;
        public const uint UserImageSize = 0x1800;
        private const int ConfigSlots = 5;

        /// <summary>
        /// A new chip: product ID 0x0352, no slot used, 26 user images at most, password matching.
        /// </summary>
        public Irps5401Chip()
        {
            WriteWord(0xFC, 0x0352);
            Registers[0x57] = (byte)UserImageCount;
            Registers[0x6C] = 0x02;
            UserImages = Enumerable.Range(0, (int)UserImageCount).Select(_ => new byte[UserImageSize]).ToArray();
        }

        /// <summary>
        /// Page 0; words are little-endian. 0xFC: product ID; 0x56[4:0]: configuration slots used;
        /// 0x56[12:8]: maximum user images; 0x58 (upper) and 0x5A (lower): user slots used; 0x6C[1]:
        /// password matches.
        /// </summary>
        public byte[] Registers { get; } = new byte[256];

        public byte[] ConfigSection { get; } = new byte[4];

        public byte[][] UserImages { get; }

        public uint ReadWord(uint register)
        {
            return (uint)(Registers[register & 0xFF] | Registers[(register + 1) & 0xFF] << 8);
        }

        public void WriteWord(uint register, uint value)
        {
            Registers[register & 0xFF] = (byte)value;
            Registers[(register + 1) & 0xFF] = (byte)(value >> 8);
        }

        private uint UserSlotsUsed => ReadWord(0x58) << 16 | ReadWord(0x5A);

        /// <summary>
        /// Stores the configuration section in the next of its five slots; false when all are used.
        /// </summary>
        public bool ProgramConfig(byte[] config)
        {
            int used = BitOperations.PopCount(Registers[0x56] & 0x1Fu);
            if (used >= ConfigSlots)
                return false;
            config.CopyTo(ConfigSection, 0);
            Registers[0x56] |= (byte)(1 << used);
            return true;
        }

        /// <summary>
        /// Stores the image, under the mask, as user image n; false when the user slots are used up.
        /// </summary>
        public bool ProgramUser(uint n, byte[] image, byte[] mask)
        {
            uint used = UserSlotsUsed;
            if (BitOperations.PopCount(used) >= (ReadWord(0x56) >> 8 & 0x1F))
                return false;
            for (int i = 0; i < UserImageSize; i++)
                UserImages[n][i] = (byte)(image[i] & mask[i]);
            used |= 1u << (int)n;
            WriteWord(0x58, used >> 16);
            WriteWord(0x5A, used & 0xFFFF);
            return true;
        }

        public bool VerifyConfig(byte[] config)
        {
            return config.SequenceEqual(ConfigSection);
        }

        /// <summary>
        /// Compares the image with user image n under the mask.
        /// </summary>
        public bool VerifyUser(uint n, byte[] image, byte[] mask)
        {
            return Enumerable.Range(0, (int)UserImageSize)
                .All(i => (image[i] & mask[i]) == (UserImages[n][i] & mask[i]));
        }
    }
}
