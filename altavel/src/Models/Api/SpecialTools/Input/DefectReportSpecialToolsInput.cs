using System.Collections.Generic;

namespace altavel.Models.Api.SpecialTools.Input
{
    /// <summary>
    /// Body of a defect report on a special tool, sent as JSON.
    /// </summary>
    public class DefectReportSpecialToolsInput
    {
        public class DefectData
        {
            public string Content { get; set; }

            public List<DefectedPart> DefectedParts { get; set; }

            public SpecialTool SpecialTool { get; set; }

            public User User { get; set; }
        }

        /// <summary>
        /// A part of the tool that is reported as defective; Amount is kept as typed.
        /// </summary>
        public class DefectedPart
        {
            public string Name { get; set; }

            public string Number { get; set; }

            public string Amount { get; set; }

            public string Comment { get; set; }
        }

        public class SpecialTool
        {
            public string Category { get; set; }

            public string SerialNumber { get; set; }

            public string Type { get; set; }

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
