/*
 * Groups what is installed on a site into three lists of the same StatisticItemInternal shape:
 * categories, product groups and products.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// The categories, product groups and products installed on a site.
    /// </summary>
    public class StatisticsSiteInternalOutput
    {
        public List<StatisticItemInternal> Categories { get; set; }

        public List<StatisticItemInternal> Pgs { get; set; }

        public List<StatisticItemInternal> Products { get; set; }

        public class StatisticItemInternal
        {
            public string Id { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Count and Quantity are separate ints, and nothing here ties one to the other.
            /// </summary>
            public int Count { get; set; }

            public int Quantity { get; set; }
        }
    }
}
