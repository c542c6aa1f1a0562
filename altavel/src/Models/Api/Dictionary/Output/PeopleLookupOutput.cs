using System.Collections.Generic;

namespace altavel.Models.Api.Dictionary.Output
{
    /// <summary>
    /// People (service engineers) found by a text; Code 2 means success.
    /// </summary>
    public class PeopleLookupOutput
    {
        public int Code { get; set; }

        public string Description { get; set; }

        public List<Person> Items { get; set; }

        public class Person
        {
            public string Id { get; set; }

            public string FullName { get; set; }

            public string Company { get; set; }
        }
    }
}
