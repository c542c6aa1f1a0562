using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    /// <summary>
    /// Result of registering a service event; Items holds the new event's id.
    /// </summary>
    public class NewServiceEventOutput
    {
        public ServisStatuses Status { get; set; }

        public string StatusText { get; set; }

        public string CodeText { get; set; }

        public string Description { get; set; }

        public List<string> Items { get; set; }
    }
}
