namespace Lornetec.Utilities.NetStandard
{
    public static partial class FileUtils
    {
        /// <summary>
        /// Reads the whole file while letting other processes keep it open for reading, writing or
        /// deleting (e.g. a document still open in Word).
        /// </summary>
        public static byte[] ReadBytesOfFileWithoutLock(string filePath)
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
