/*
 * Describes the JSON shape of an issue notification, which Newtonsoft.Json reads and writes
 * through the JsonProperty names rather than the C# property names. NotifyIssueData bundles one
 * User, Product, Issue and Location object. The outer class holds no data of its own and only
 * scopes these nested types, so they do not clash with the same-named types in NotifyRSInput.
 * Every field except Issue.IsForCase is a string, so dates, codes and numbers pass through
 * unparsed and unvalidated. A key missing from the JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Notification.Input
{
    public class NotifyIssueInput
    {
        public class NotifyIssueData
        {
            /// <summary>
            /// The wire key is "User" while the property is UserInput, so renaming the property
            /// leaves the JSON unchanged, but changing the attribute argument changes the expected
            /// payload. The three members below follow the same pattern.
            /// </summary>
            [JsonProperty("User")]
            public User UserInput { get; set; }

            [JsonProperty("Product")]
            public Product ProductInput { get; set; }

            [JsonProperty("Issue")]
            public Issue IssueInput { get; set; }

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

            /// <summary>
            /// This date and the two below are plain strings, so no format check happens while
            /// deserializing; a value such as "unknown" is stored as is.
            /// </summary>
            [JsonProperty("ManufacturingDate")]
            public string ManufacturingDate { get; set; }

            [JsonProperty("DeliveryDate")]
            public string DeliveryDate { get; set; }

            [JsonProperty("CommissioningDate")]
            public string CommissioningDate { get; set; }
        }

        public class Issue
        {
            [JsonProperty("Id")]
            public string Id { get; set; }

            /// <summary>
            /// The key "Issue" binds to IssueContent, a string, which is separate from the Issue
            /// class that contains it.
            /// </summary>
            [JsonProperty("Issue")]
            public string IssueContent { get; set; }

            [JsonProperty("QrCodeRaw")]
            public string QrCodeRaw { get; set; }

            /// <summary>
            /// This is a non-nullable bool, so when "IsForCase" is absent from the JSON it stays
            /// false rather than null.
            /// </summary>
            [JsonProperty("IsForCase")]
            public bool IsForCase { get; set; }
        }
    }
}
