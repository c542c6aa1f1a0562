using System.IO;

namespace altavel.Droid.Helpers
{
    /// <summary>
    /// The MIME type Android viewers are asked to open a file as, from its extension.
    /// </summary>
    public static class MimeType
    {
        /// <summary>
        /// Matching ignores case, so "Report.PDF" gives "application/pdf". Each case keeps the
        /// leading dot because Path.GetExtension returns it with the extension.
        /// </summary>
        public static string GetMIMEType(string fileName)
        {
            switch ((Path.GetExtension(fileName) ?? "").ToLowerInvariant())
            {
                case ".txt": return "text/plain";
                case ".htm":
                case ".html": return "text/html";
                case ".pdf": return "application/pdf";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xls": return "application/vnd.ms-excel";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".ppt": return "application/vnd.ms-powerpoint";
                case ".pptx": return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                case ".csv": return "text/csv";
                case ".zip": return "application/zip";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".svg": return "image/svg+xml";
                case ".mp4": return "video/mp4";
                case ".mp3": return "audio/mpeg";
                default: return "*/*";
            }
        }
    }
}
