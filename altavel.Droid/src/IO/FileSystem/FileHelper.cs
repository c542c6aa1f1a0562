/*
 * Implements the Android side of a file helper. Every path it builds sits under the Personal
 * special folder. Incoming streams and strings are written there under names made from the current
 * tick count, and files are read back as bytes. A file is shown to the user by wrapping it in a
 * FileProvider content URI and sending it in a view intent. SaveFileLocally goes through
 * GenerateStreamFromString, and both save methods name their files through GetLocalFilePath.
 * OpenFile depends on CrossCurrentActivity having a current activity.
 */
using Android.Content;
using Android.Net;
using Android.Widget;
using AndroidX.Core.Content;
using altavel.IO.FileSystem;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace altavel.Droid.IO.FileSystem
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, filename);
        }

        public void OpenFile(string filePath, string fileName)
        {
            try
            {
                var file = new Java.IO.File(filePath);
                file.SetReadable(true);
                string mimeType = "";
                var ext = Path.GetExtension(fileName);
                switch (ext.ToLower())
                {
                    case ".txt":
                        mimeType = "text/plain";
                        break;
                    case ".doc":
                    case ".docx":
                        mimeType = "application/msword";
                        break;
                    case ".pdf":
                        mimeType = "application/pdf";
                        break;
                    case ".xls":
                    case ".xlsx":
                        mimeType = "application/vnd.ms-excel";
                        break;
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        mimeType = "image/jpeg";
                        break;
                    default:
                        mimeType = "*/*";
                        break;
                }
                // The authority must match a FileProvider declared for the app, or GetUriForFile
                // throws and only the outer catch logs it.
                Android.Net.Uri uri = FileProvider.GetUriForFile(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext.PackageName + ".fileprovider", file);
                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, mimeType);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);
                // Without this grant the receiving app cannot read the content URI.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                // This inner catch covers the case where starting the viewer fails, for example
                // when no app handles the type, and shows a short toast. Earlier failures are only
                // logged.
                try
                {
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext, "Wystąpił problem podczas otwierania pliku", ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public string SaveImageLocally(System.IO.Stream imageStream)
        {
            // The result is e.g. "<ticks>.png" in the Personal folder. WriteAllBytes replaces any
            // existing file with the same name.
            var filePath = GetLocalFilePath(string.Format("{0}.png", DateTime.Now.Ticks));
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // The copy starts at the stream's current position. The caller's stream is not
                // disposed here.
                imageStream.CopyTo(memoryStream);
                System.IO.File.WriteAllBytes(filePath, memoryStream.ToArray());
            }
            return filePath;
        }

        public string SaveFileLocally(string file)
        {
            // StreamWriter encodes the string as UTF-8 by default.
            Stream stream = GenerateStreamFromString(file);

            var filePath = GetLocalFilePath(string.Format("{0}.jpg", DateTime.Now.Ticks));
            using (var memoryStream = new System.IO.MemoryStream())
            {
                stream.CopyTo(memoryStream);
                System.IO.File.WriteAllBytes(filePath, memoryStream.ToArray());
            }
            return filePath;
        }

        public Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is not disposed, since that would also close the returned stream. Flush
            // pushes the buffered text into it, and resetting Position lets readers start from the
            // beginning.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public byte[] ReadAllBytes(string filePath)
        {
            // A missing file gives null rather than an exception, so callers must check for it.
            if (File.Exists(filePath))
                return File.ReadAllBytes(filePath);
            return null;
        }
    }
}
