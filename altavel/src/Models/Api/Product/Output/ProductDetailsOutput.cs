/*
 * Plain data holder for product details wrapped in an Items list; each item joins the product's
 * own fields with those of the site it stands on.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output
{
    /// <summary>
    /// Product details envelope; a lookup by id is expected to hold exactly one item.
    /// </summary>
    public class ProductDetailsOutput
    {
        public List<ProductDetails> Items { get; set; }

        public class ProductDetails
        {
            public string ServisId { get; set; }

            public string CID { get; set; }

            public string ProductName { get; set; }

            public string Description { get; set; }

            public string TypeCode { get; set; }

            public string CategoryCode { get; set; }

            public string ProductGroupName { get; set; }

            public string SerialNumber { get; set; }

            /// <summary>
            /// Status here is plain text, unlike the RunningStatus enum used by
            /// ProductDetailsInternalOutput.
            /// </summary>
            public string Status { get; set; }

            public string DRAVEVIOManufacturer { get; set; }

            public string DeliveryDate { get; set; }

            public string CommisioningDate { get; set; }

            /// <summary>
            /// The site fields, from SiteId to CountryName, describe where the product stands
            /// rather than the product itself.
            /// </summary>
            public string SiteId { get; set; }

            public string SiteName { get; set; }

            public string SiteZipCode { get; set; }

            public string CityName { get; set; }

            public string CountryName { get; set; }
        }
    }
}
