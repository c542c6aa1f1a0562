/*
 * Shapes a suggestion about a special tool: SuggestionData joins the suggestion text with the tool
 * it concerns and the user sending it. SpecialTool and User are nested types of their own, so they
 * are separate types from the same-named ones in DefectReportSpecialToolsInput.
 */
namespace altavel.Models.Api.SpecialTools.Input
{
    /// <summary>
    /// Body of a suggestion about a special tool, sent as JSON.
    /// </summary>
    public class SuggestionReportSpecialToolsInput
    {
        public class SuggestionData
        {
            public string Suggestion { get; set; }

            public SpecialTool SpecialTool { get; set; }

            public User User { get; set; }
        }

        public class SpecialTool
        {
            public string Category { get; set; }

            public string SerialNumber { get; set; }

            public string Type { get; set; }

            /// <summary>
            /// CreationDate is a string, so its format is whatever the sender puts in.
            /// </summary>
            public string CreationDate { get; set; }
        }

        public class User
        {
            public string Name { get; set; }

            public string Surname { get; set; }

            public string Email { get; set; }

            public string CountryCode { get; set; }

            public string ContactNumber { get; set; }
        }
    }
}
