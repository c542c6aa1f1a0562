/*
 * Uploads the file at filePath as an attachment to the item with the given id and internal
 * document type. The description defaults to empty and visibility to external.
 */
using altavel.Models.Api.File.Output;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces.Api.Base;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface IFileService : IBaseService
    {
        Task<UploadAttachmentFileOutput> UploadAttachmentFile(string email, string id, DocumentService.DocumentTypeInternal idType, bool isLocalId, string filePath,
            string description = "", bool isExternallyVisible = true);
    }
}
