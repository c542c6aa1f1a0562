/*
 * Plain data holder for a product's contract list, with every field kept as text.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    /// <summary>
    /// The contracts of a product.
    /// </summary>
    public class AgreementsOutput
    {
        public IList<Agreement> Items { get; set; }

        public class Agreement
        {
            public string ContractNumber { get; set; }

            public string Description { get; set; }

            public string StandardNumber { get; set; }

            /// <summary>
            /// Dates are kept as strings, so nothing here checks or parses their format.
            /// </summary>
            public string StartDate { get; set; }

            public string ExpirationDate { get; set; }
        }
    }
}
