/*
 * Describes the JSON shape of a recommended-service notification, with Newtonsoft.Json binding
 * each JsonProperty key to its property. NotifyRSData bundles one User, Product,
 * RecommendedService and Location object, and the outer class only scopes these nested types.
 * User, Location and Product carry the same keys as their counterparts in NotifyIssueInput but are
 * distinct types, so an object of one cannot be assigned to the other without copying fields.
 * Every field except RecommendedService.IsForCase is a string, and a key missing from the JSON
 * leaves its property null.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Notification.Input
{
    public class NotifyRSInput
    {
        public class NotifyRSData
        {
            [JsonProperty("User")]
            public User UserInput { get; set; }

            [JsonProperty("Product")]
            public Product ProductInput { get; set; }

            /// <summary>
            /// The wire key is spelled "RecommenededService" exactly as written here. A payload
            /// that uses another spelling leaves this property null, because Newtonsoft's fallback
            /// match only ignores differences in case.
            /// </summary>
            [JsonProperty("RecommenededService")]
            public RecommendedService RecommenededServiceInput { get; set; }

            [JsonProperty("Location")]
            public Location LocationInput { get; set; }
        }

        public class User
        {
            [JsonProperty("Email")]
            public string Email { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("Surname")]
            public string Surname { get; set; }

            [JsonProperty("ContactNumber")]
            public string ContactNumber { get; set; }

            [JsonProperty("CountryCode")]
            public string CountryCode { get; set; }
        }

        public class Location
        {
            [JsonProperty("Address")]
            public string Address { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("City")]
            public string City { get; set; }

            [JsonProperty("ZipCode")]
            public string ZipCode { get; set; }

            [JsonProperty("Country")]
            public string Country { get; set; }
        }

        public class Product
        {
            [JsonProperty("Id")]
            public string Id { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            [JsonProperty("Type")]
            public string Type { get; set; }

            [JsonProperty("Cid")]
            public string Cid { get; set; }

            [JsonProperty("ProductName")]
            public string ProductName { get; set; }

            [JsonProperty("CategoryCode")]
            public string CategoryCode { get; set; }

            [JsonProperty("CategoryName")]
            public string CategoryName { get; set; }

            [JsonProperty("ProductGroupName")]
            public string ProductGroupName { get; set; }

            [JsonProperty("SerialNumber")]
            public string SerialNumber { get; set; }

            [JsonProperty("StatusCode")]
            public string StatusCode { get; set; }

            [JsonProperty("Manufacturer")]
            public string Manufacturer { get; set; }

            [JsonProperty("ManufacturingDate")]
            public string ManufacturingDate { get; set; }

            [JsonProperty("DeliveryDate")]
            public string DeliveryDate { get; set; }

            [JsonProperty("CommissioningDate")]
            public string CommissioningDate { get; set; }
        }

        /// <summary>
        /// This class takes the place of the Issue type in NotifyIssueInput and adds
        /// NotificationEmails and PlannedDate.
        /// </summary>
        public class RecommendedService
        {
            [JsonProperty("Id")]
            public string Id { get; set; }

            [JsonProperty("Type")]
            public string Type { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }

            /// <summary>
            /// This is a single string, so if several addresses are sent they arrive together in
            /// one value and are not split here.
            /// </summary>
            [JsonProperty("NotificationEmails")]
            public string NotificationEmails { get; set; }

            /// <summary>
            /// The planned date is kept as raw text, so no date parsing or range check happens on
            /// this type.
            /// </summary>
            [JsonProperty("PlannedDate")]
            public string PlannedDate { get; set; }

            /// <summary>
            /// This is a non-nullable bool, so a payload without "IsForCase" reads as false.
            /// </summary>
            [JsonProperty("IsForCase")]
            public bool IsForCase { get; set; }
        }
    }
}
