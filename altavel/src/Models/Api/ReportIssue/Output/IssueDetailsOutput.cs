/*
 * Plain data holder for one issue: Details carries the issue's header fields and Messages its
 * messages, with Code and Description beside them on the envelope.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.ReportIssue.Output
{
    /// <summary>
    /// One issue with its messages; Code "2" means success.
    /// </summary>
    public class IssueDetailsOutput
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public InstallationIssueDetails Details { get; set; }

        public List<InstallationIssueMessage> Messages { get; set; }

        /// <summary>
        /// The same fields as IssueOutput.IssueItem.
        /// </summary>
        public class InstallationIssueDetails
        {
            public string Id { get; set; }

            public string Issue { get; set; }

            public string Date { get; set; }

            public string UserEmail { get; set; }

            public string UserFirstName { get; set; }

            public string UserLastName { get; set; }

            public string UserFullName { get; set; }

            /// <summary>
            /// Counts and yes/no values such as IsForCase are strings, so reading them as numbers
            /// or flags needs parsing.
            /// </summary>
            public string AttachmentsCount { get; set; }

            public string MessagesCount { get; set; }

            public string IsForCase { get; set; }

            public string IsExternallyVisible { get; set; }
        }

        /// <summary>
        /// Each message has its text and a Type, both strings; nothing here limits the Type values.
        /// </summary>
        public class InstallationIssueMessage
        {
            public string Message { get; set; }

            public string Type { get; set; }
        }
    }
}
