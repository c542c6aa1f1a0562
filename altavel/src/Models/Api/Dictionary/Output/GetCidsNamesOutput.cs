using System.Collections.Generic;

namespace altavel.Models.Api.Dictionary.Output
{
    /// <summary>
    /// Names of the products of a list of CIDs; Code 2 means success.
    /// </summary>
    public class GetCidsNamesOutput
    {
        public int Code { get; set; }

        public List<CidDetails> Items { get; set; }

        public class CidDetails
        {
            public string Cid { get; set; }

            public string CategoryName { get; set; }
        }
    }
}
