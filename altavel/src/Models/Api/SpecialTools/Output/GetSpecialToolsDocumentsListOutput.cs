using System.Collections.Generic;

namespace altavel.Models.Api.SpecialTools.Output
{
    /// <summary>
    /// The documents of a special tool.
    /// </summary>
    public class GetSpecialToolsDocumentsListOutput
    {
        public IList<SpecialToolDocument> Data { get; set; }

        public class SpecialToolDocument
        {
            public string FileId { get; set; }

            public string FileName { get; set; }

            public string FileExtension { get; set; }

            public string FileSize { get; set; }

            public string Title { get; set; }

            public string EditDate { get; set; }

            /// <summary>
            /// Set by the app to where the file was saved; not part of the response.
            /// </summary>
            public string Path { get; set; }
        }
    }
}
