using System.Collections.Generic;

namespace altavel.Models.Api.Dictionary.Output
{
    /// <summary>
    /// The problem types of a product (by CID); Code 2 means success.
    /// </summary>
    public class ProblemTypesOutput
    {
        public int Code { get; set; }

        public string Description { get; set; }

        public List<DictionaryItem> Items { get; set; }

        public class DictionaryItem
        {
            public string Key { get; set; }

            public string Value { get; set; }
        }
    }
}
