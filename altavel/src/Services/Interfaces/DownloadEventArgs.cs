/*
 * Carries the outcome of a download as three read-only values, set once by the constructor:
 * whether the file was saved, its path and its folder.
 */
using System;

namespace altavel.Services.Interfaces
{
    /// <summary>
    /// Result of a download reported through IDownloadService.OnFileDownloaded.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(bool fileSaved, string filePath, string folder)
        {
            FileSaved = fileSaved;
            FilePath = filePath;
            Folder = folder;
        }

        public bool FileSaved { get; }

        public string FilePath { get; }

        public string Folder { get; }
    }
}
