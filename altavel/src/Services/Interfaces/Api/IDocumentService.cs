/*
 * Defines the document API contract. A blob id yields the document content as a MemoryStream,
 * while a servis id and an internal document type yield the matching internal document entries.
 */
using altavel.Models.Api.Site.Output;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces.Api.Base;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface IDocumentService : IBaseService
    {
        Task<MemoryStream> GetDocumentStream(string blobId);
        Task<IList<DocumentInternalOutput.DocumentInternal>> GetDocumentsPerTypeInternal(string servisId, DocumentService.DocumentTypeInternal documentType);
    }
}
