/*
 * Defines the download contract. It fetches a URL into a folder with optional request headers and
 * returns a string, raises OnFileDownloaded, opens files and saves a stream locally under a given
 * extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces
{
    public interface IDownloadService
    {
        Task<string> DownloadFile(string url, string folder, Dictionary<string, string> headersValues = null);
        void OpenFile(string filePath);

        event EventHandler<DownloadEventArgs> OnFileDownloaded;

        string SaveFileLocally(Stream imageStream, string ext);
    }
}
