/*
 * Plain data holder for one installation's details: Item carries the installation's fields, and
 * StatusText sits beside it on the envelope. Only Status is typed by an enum from altavel.Enums.
 * The two coordinates are nullable numbers and the access flags are bools. Every other field is
 * text, and nothing here checks it.
 */
using altavel.Enums;

namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// Details of one installation. The whole output is kept in a product draft.
    /// </summary>
    public class ProductDetailsInternalOutput
    {
        public ProductDetailsInternal Item { get; set; }

        public string StatusText { get; set; }

        public class ProductDetailsInternal
        {
            public string InstallationId { get; set; }

            /// <summary>
            /// With ParentInstallationId and IsTopLevel, this places the installation in its tree;
            /// nothing here keeps the three consistent.
            /// </summary>
            public string TopInstallationId { get; set; }

            public string ParentInstallationId { get; set; }

            public bool IsTopLevel { get; set; }

            public string ProductStructure { get; set; }

            public string Cid { get; set; }

            public string ProductName { get; set; }

            public string TypeCode { get; set; }

            public string CategoryCode { get; set; }

            public string CategoryName { get; set; }

            public string ProductGroup { get; set; }

            public string ProductGroupName { get; set; }

            public string SerialNumber { get; set; }

            /// <summary>
            /// The running status code, e.g. IS_RUN.
            /// </summary>
            public RunningStatus Status { get; set; }

            public string StatusName { get; set; }

            public string Manufacturer { get; set; }

            /// <summary>
            /// Dates are strings and are parsed nowhere here.
            /// </summary>
            public string DeliveryDate { get; set; }

            public string ManufacturingDate { get; set; }

            public string Description { get; set; }

            public string CustomerTag { get; set; }

            public string SiteId { get; set; }

            public string CountryCode { get; set; }

            /// <summary>
            /// Null when the installation has no position.
            /// </summary>
            public double? Latitude { get; set; }

            /// <summary>
            /// Null as for Latitude; nothing here forces both coordinates to be null or set
            /// together.
            /// </summary>
            public double? Longitude { get; set; }

            /// <summary>
            /// These flags stay false when never set.
            /// </summary>
            public bool HasAttachmentsAccess { get; set; }

            public bool HasAddRecommendedServiceAccess { get; set; }

            public bool HasAddServiceEventAccess { get; set; }

            public bool EmailToCaseFlag { get; set; }
        }
    }
}
