/*
 * Uploads one local file as an attachment through a multipart POST: text fields for the email, the
 * id-kind flag, the description and the visibility are added first, then the file bytes, while the
 * id type and id travel inside a percent-encoded url query parameter. The parsed result object is
 * returned, or null when the call yields no response or no object.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using altavel.Helpers;
using altavel.Models.Api.File.Output;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;

namespace altavel.Services.Implementations.Api
{
    public class FileService : Base.BaseService, IFileService
    {
        private readonly IRestService _restService;

        public FileService(IRestService restService)
        {
            this._restService = restService;
        }

        public async Task<UploadAttachmentFileOutput> UploadAttachmentFile(string email, string id, DocumentService.DocumentTypeInternal idType, bool isLocalId, string filePath, string description = "", bool isExternallyVisible = true)
        {
            var idTypeInt = (int) idType;
            var multipart = new MultipartFormDataContent();
            multipart.Add(new StringContent(email), "email");
            // bool.ToString yields "True" or "False", so both flags are sent capitalised.
            multipart.Add(new StringContent(isLocalId.ToString()), "isLocalId");
            multipart.Add(new StringContent(description), "description");
            multipart.Add(new StringContent(isExternallyVisible.ToString()), "isExternallyVisible");


            var arrayBuffer = FileHelper.ImageFileToByteArray(filePath);
            // Only MediaType is overwritten, so the boundary parameter already on the header is
            // kept.
            multipart.Headers.ContentType.MediaType = "multipart/form-data";
            var fileName = Path.GetFileName(filePath);
            // The field name and file name are passed already wrapped in double quotes.
            multipart.Add(new ByteArrayContent(arrayBuffer, 0, arrayBuffer.Length), "\"file\"", "\"" + fileName + "\"");
            // The url value decodes to /?idType={0}&id={1}; an enum value of 3 and id 42 give
            // url=%2F%3FidType%3D3%26id%3D42, with the id inserted unencoded.
            var resultResponse = await _restService.PostResponse<UploadAttachmentFileOutput>(string.Format("servis-files-uploadAttachmentFiles?url=%2F%3FidType%3D{0}%26id%3D{1}", idTypeInt, id), 120000, true, multipart, false, false, false, null);

            if (resultResponse != null && resultResponse.Object != null)
            {
                return (UploadAttachmentFileOutput) resultResponse.Object;
            }

            return null;
        }
    }
}
