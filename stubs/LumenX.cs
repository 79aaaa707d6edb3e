// Stand-in for the host framework's data file types and the maker's .mic file loader.
using System;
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

    public class FileLoaderRockyMic
    {
        public void Init() { }
        public FileLoaderResponse DetectMicFile(string filePath) { return new FileLoaderResponse(); }
        public byte[] TranslateMicFile(string filePath) { return new byte[0]; }
    }
}
