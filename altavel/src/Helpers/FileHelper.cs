using System.IO;

namespace altavel.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// The whole file as bytes, e.g. a picked photo before it is uploaded.
        /// </summary>
        public static byte[] ImageFileToByteArray(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
