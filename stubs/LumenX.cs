// Stand-in for the host framework's data file types and the maker's .mic file loader.
using System;
using System.Collections.Generic;
using System.IO;

namespace DataIO.LumenX
{
    /// <summary>
    /// An algo that loads its own data files.
    /// </summary>
    public interface IFileLoader
    {
        string[] GetFileExtensions();
        Tuple<bool, string> DetectTranslatedImage(string filePath);
        void TranslateImage(string filePath, FileStream translatedImage);
    }

    /// <summary>
    /// The device description that CollectDeviceInfo reports.
    /// </summary>
    public class Info
    {
    }

    public class FileLoaderResponse
    {
        public bool StatusFlag { get; set; }
        public string ResponseText { get; set; }
    }

    /// <summary>
    /// Stand-in for the maker's .mic loader. A .mic file here is text: hexadecimal byte pairs, any
    /// number of pairs a line, LF or CR LF line ends. The bytes in order are the image: 4
    /// configuration bytes, 0x1800 mask bytes, then 1 to 26 user images of 0x1800 bytes.
    /// </summary>
    public class FileLoaderRockyMic
    {
        private const int ImageSize = 0x1800, MaxUserImages = 26;
        private string _filePath;
        private byte[] _image;

        /// <summary>
        /// Drops what the loader holds from the last file.
        /// </summary>
        public void Init()
        {
            _filePath = null;
            _image = null;
        }

        /// <summary>
        /// Reads the file; on failure ResponseText says why it is refused.
        /// </summary>
        public FileLoaderResponse DetectMicFile(string filePath)
        {
            string fault = Parse(filePath, out _image);
            _filePath = fault == null ? filePath : null;
            return new FileLoaderResponse { StatusFlag = fault == null, ResponseText = fault };
        }

        public byte[] TranslateMicFile(string filePath)
        {
            if (filePath != _filePath)
            {
                var response = DetectMicFile(filePath);
                if (!response.StatusFlag)
                    throw new InvalidDataException(response.ResponseText);
            }
            return _image;
        }

        private static string Parse(string filePath, out byte[] image)
        {
            image = null;
            if (!File.Exists(filePath))
                return "File not found: " + filePath;
            var bytes = new List<byte>();
            string[] lines = File.ReadAllText(filePath).Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].TrimEnd('\r');
                int bad = Array.FindIndex(line.ToCharArray(), c => !Uri.IsHexDigit(c));
                if (bad >= 0)
                    return string.Format("Line {0}: '{1}' is not a hexadecimal digit.", n + 1, line[bad]);
                if (line.Length % 2 != 0)
                    return string.Format("Line {0}: odd number of hexadecimal digits.", n + 1);
                bytes.AddRange(Convert.FromHexString(line));
            }
            long userImages = (bytes.Count - 4L) / ImageSize - 1;
            if (bytes.Count < 4 || (bytes.Count - 4) % ImageSize != 0 || userImages < 1 || userImages > MaxUserImages)
                return string.Format("{0} bytes do not fit the .mic layout: 4 configuration bytes, 0x1800 mask bytes, " +
                    "then 1 to 26 user images of 0x1800 bytes.", bytes.Count);
            image = bytes.ToArray();
            return null;
        }
    }
}
