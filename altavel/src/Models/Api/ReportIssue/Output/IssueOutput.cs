using System.Collections.Generic;

namespace altavel.Models.Api.ReportIssue.Output
{
    /// <summary>
    /// The issues reported on an installation; Code "2" means success.
    /// </summary>
    public class IssueOutput
    {
        public string Code { get; set; }

        public List<IssueItem> Items { get; set; }

        public class IssueItem
        {
            public string Id { get; set; }

            public string Issue { get; set; }

            public string Date { get; set; }

            public string UserEmail { get; set; }

            public string UserFirstName { get; set; }

            public string UserLastName { get; set; }

            public string UserFullName { get; set; }

            public string AttachmentsCount { get; set; }

            public string MessagesCount { get; set; }

            public string IsForCase { get; set; }

            public string IsExternallyVisible { get; set; }

            /// <summary>
            /// Set by the app when the product is kept as a draft, so the details open offline.
            /// </summary>
            public IssueDetailsOutput IssueDetails { get; set; }
        }

        /// <summary>
        /// A file attached to an issue; the app fills it from the issue's documents.
        /// </summary>
        public class Attachment
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public string Path { get; set; }

            public string Size { get; set; }

            public string FileCategory { get; set; }

            public string CreationDate { get; set; }

            public string LastModificationDate { get; set; }
        }
    }
}
