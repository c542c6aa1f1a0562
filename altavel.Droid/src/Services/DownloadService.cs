/*
 * Downloads a URL with WebClient into a folder under the Personal special folder and reports the
 * outcome through OnFileDownloaded. It then copies the file into the public Downloads directory
 * and opens it in a viewer app. The public fields PathToNewFile and FolderName are set by
 * DownloadFile and read later by the Completed handler and the catch block, so overlapping
 * downloads on one instance share them. Control runs from DownloadFile to the client's
 * DownloadFileCompleted event, into Completed, then to the event and finally OpenFile.
 */
using Android.Content;
using Android.Widget;
using AndroidX.Core.Content;
using System;
using System.Collections.Generic;
using System.Net;
using altavel.Services.Interfaces;

namespace altavel.Droid.Services
{
    public class DownloadService : IDownloadService
    {

        public string PathToNewFile;
        public string FolderName;
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;
        /// <summary>
        /// Returns the same folder path that DownloadFile uses, without creating it.
        /// </summary>
        public string GetNewPath(string folderName)
        {
            var path = System.IO.Path.Combine(
             System.Environment.GetFolderPath(
                 System.Environment.SpecialFolder.Personal),
                 folderName);

            return path;
        }

        public async System.Threading.Tasks.Task<string> DownloadFile(string url, string folderName,
            Dictionary<string, string> headersValues = null)
        {

            var folderPath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.Personal),
                folderName);
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(folderPath);

            FolderName = folderName;

            try
            {
                WebClient webClient = new WebClient();

                // A null dictionary means no extra request headers are added.
                if (headersValues is object)
                {
                    foreach (var keyValue in headersValues)
                    {
                        webClient.Headers.Add(keyValue.Key, keyValue.Value);
                    }
                }

                // Completed raises OnFileDownloaded and then calls OpenFile.
                webClient.DownloadFileCompleted += Completed;

                // The file is named after its folder: folderName "reports" gives
                // ".../reports/reports".
                PathToNewFile = System.IO.Path.Combine(folderPath, folderName);

                // A failed or invalid request throws here and lands in the catch below.
                await webClient.DownloadFileTaskAsync(new Uri(url), PathToNewFile);

                return PathToNewFile;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                // The path is returned in both outcomes, so failure is reported only through the
                // event's false flag.
                if (OnFileDownloaded is object)
                    OnFileDownloaded(this, new DownloadEventArgs(false, PathToNewFile, FolderName));

                return PathToNewFile;
            }



        }

        public void OpenFile(string filePath)
        {
            try
            {
                byte[] byteArr = System.IO.File.ReadAllBytes(filePath);
                var fileName = System.IO.Path.GetFileName(filePath);

                // Builds a path in the public Downloads directory from the file name alone.
                // WriteAllBytes overwrites any file already there with that name.
                string path = Android.OS.Environment.ExternalStorageDirectory.Path + "/" + Android.OS.Environment.DirectoryDownloads + "/" + fileName;
                System.IO.File.WriteAllBytes(path, byteArr);

                var file = new Java.IO.File(path);
                file.SetReadable(true);
                Intent intent = new Intent(Android.Content.Intent.ActionView);
                // NewTask is needed because the activity is started from the application context,
                // not an activity.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                Android.Net.Uri fileURI = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.ApplicationContext.PackageName + ".fileprovider", file);
                // The MIME type comes from the original file path, not the copied one.
                var mimeType = Helpers.MimeType.GetMIMEType(filePath);
                intent.SetDataAndType(fileURI, mimeType);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                // If no app can show the file, a toast says it was downloaded but cannot be
                // opened. Earlier failures are only logged.
                try
                {
                    Android.App.Application.Context.StartActivity(intent);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Toast.MakeText(Android.App.Application.Context, "File was downloaded but cannot be opened on this device.", ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Copies the stream from its current position into the Personal folder under the given
        /// name and returns that path.
        /// </summary>
        public string SaveFileLocally(System.IO.Stream imageStream, string fileName)
        {
            var filePath = GetLocalFilePath(fileName);
            using (var memoryStream = new System.IO.MemoryStream())
            {
                imageStream.CopyTo(memoryStream);
                System.IO.File.WriteAllBytes(filePath, memoryStream.ToArray());
            }
            return filePath;
        }


        public string GetLocalFilePath(string filename)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            return System.IO.Path.Combine(path, filename);
        }


        /// <summary>
        /// A non-null Error raises the event with false, otherwise with true. OpenFile runs in both
        /// cases; if no file exists, its read throws and is logged.
        /// </summary>
        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error is object)
            {
                if (OnFileDownloaded is object)
                    OnFileDownloaded(this, new DownloadEventArgs(false, PathToNewFile, FolderName));
            }
            else
            if (OnFileDownloaded is object)
                OnFileDownloaded(this, new DownloadEventArgs(true, PathToNewFile, FolderName));

            OpenFile(PathToNewFile);
        }

    }
}
