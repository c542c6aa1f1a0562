/*
 * Declares one async query that returns the special tool documents matching the given input, with
 * the user's email passed alongside it.
 */
using altavel.Services.Interfaces.Api.Base;
using altavel.Models.Api.SpecialTools.Input;
using altavel.Models.Api.SpecialTools.Output;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface ISpecialToolsDocumentService : IBaseService
    {
        Task<IList<GetSpecialToolsDocumentsListOutput.SpecialToolDocument>> GetSpecialToolDocumentList(
            GetSpecialToolsDocumentsListInput specialTool,
            string email);
    }
}
