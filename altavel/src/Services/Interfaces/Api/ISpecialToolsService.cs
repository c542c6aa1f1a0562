/*
 * Declares two async operations that send special-tools feedback. One sends a defect report built
 * from DefectData, the other a suggestion report built from SuggestionData, and each returns its
 * own output model.
 */
using altavel.Services.Interfaces.Api.Base;
using altavel.Models.Api.SpecialTools.Input;
using altavel.Models.Api.SpecialTools.Output;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface ISpecialToolsService : IBaseService
    {
        Task<DefectReportSpecialToolsOutput> SendDefectReportAsync(DefectReportSpecialToolsInput.DefectData defectData);
        Task<SuggestionReportSpecialToolsOutput> SendSuggestionReportAsync(SuggestionReportSpecialToolsInput.SuggestionData suggestionData);
    }
}
