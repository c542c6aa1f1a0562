/*
 * Reaches files stored behind the rest service and reads local files. GetDocumentStream downloads
 * one blob by id and hands back the body as a MemoryStream. GetDocumentsPerTypeInternal lists the
 * attachments of an entity, using DocumentTypeInternal to say what kind of entity the id refers
 * to. readFile first asks the platform file helper, resolved through DependencyService, to save
 * the source locally, then reads that file's bytes.
 */
using altavel.Models.Api.Site.Output;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;

namespace altavel.Services.Implementations.Api
{
    public class DocumentService : BaseService, IDocumentService
    {
        private readonly IRestService _restService;

        public DocumentService(IRestService restService)
        {
            _restService = restService;
        }

        #region static methods

        /// <summary>
        /// Each member's integer value is what GetDocumentsPerTypeInternal sends as idType, so
        /// renumbering a member changes the request.
        /// </summary>
        public enum DocumentTypeInternal
        {
            Site = 0,
            ServiceContract = 1,
            Installation = 2,
            ServiceEvent = 3,
            Project = 4,
            RecommendedService = 5,
            InstallationIssue = 6
        }

        #endregion

        #region public methods

        #region GetDocument

        /// <summary>
        /// The blob id is placed directly into the url parameter of the download route.
        /// </summary>
        public async Task<MemoryStream> GetDocumentStream(string blobId)
        {
            // async task returning actual response
            var downloadResponse = await _restService.GetDownloadResponse<string>($"servis-file-download?url={blobId}", 20000, true, "", false, false, true);
            if (downloadResponse != null && downloadResponse.Object != null)
            {
                // The `as` cast yields null when the downloaded Object is not a MemoryStream, the
                // same result as a failed download.
                return downloadResponse.Object as MemoryStream;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region GetDocumentsPerTypeInternal

        public async Task<IList<DocumentInternalOutput.DocumentInternal>> GetDocumentsPerTypeInternal(string servisId, DocumentService.DocumentTypeInternal documentType)
        {
            // async task returning actual response
            int id = (int)documentType;
            // %26 is an encoded '&'. It keeps idType, id and isLocalId inside the url parameter
            // instead of making them top-level query parameters of the route. For example,
            // Installation with servisId X gives url=/?idType=2%26id=X%26isLocalId=false.
            var documentsResponse = await _restService.GetResponse<DocumentInternalOutput>($"servis-files-getAttachmentFile?url=/?idType={id}%26id={servisId}%26isLocalId=false", 20000, true);
            if (documentsResponse != null && documentsResponse.Object != null)
            {
                // Only the Items list of the output is returned, and null when there is no
                // response.
                return ((DocumentInternalOutput)documentsResponse.Object).Items;
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// The local save runs outside the try, so anything it throws propagates to the caller.
        /// Inside the try only FileNotFoundException is caught and written to the console, and
        /// other IO errors also propagate.
        /// </summary>
        public void readFile(string source)
        {
            DependencyService.Get<altavel.IO.FileSystem.IFileHelper>().SaveFileLocally(source);
            try
            {

                byte[] bytes;
                using (FileStream fs = new FileStream(source, FileMode.Open, FileAccess.Read))
                {

                    // The buffer is sized from the stream length at open time, and the count is
                    // cast to int.
                    bytes = new byte[fs.Length];
                    int numBytesToRead = (int)fs.Length;
                    int numBytesRead = 0;
                    while (numBytesToRead > 0)
                    {
                        // Read may return anything from 0 to numBytesToRead.
                        int n = fs.Read(bytes, numBytesRead, numBytesToRead);

                        // Break when the end of the file is reached.
                        if (n == 0)
                            break;

                        // The offset and the remaining count move together, so each Read fills the
                        // buffer from where the last one stopped.
                        numBytesRead += n;
                        numBytesToRead -= n;
                    }
                    numBytesToRead = bytes.Length;

                }
            }
            catch (FileNotFoundException ioEx)
            {
                Console.WriteLine(ioEx.Message);
            }
        }

        #endregion
    }
}
