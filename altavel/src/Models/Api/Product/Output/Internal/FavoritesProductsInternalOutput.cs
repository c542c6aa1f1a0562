/*
 * Receives the user's favourite products. Unlike most sibling replies, the top-level Status here
 * is a typed enum, and there is no Code field. Each entry in Items describes one product: its
 * identifiers, category, product group, manufacturing date and two flags. Newtonsoft.Json maps
 * every property through the key in its attribute, so renaming a property in C# leaves the wire
 * format unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    public class FavoritesProductsInternalOutput
    {
        [JsonProperty("StatusText")]
        public String StatusText { get; set; }

        /// <summary>
        /// Read as ProductStatus, so the JSON may carry either the number or the member name;
        /// serializing without a string enum converter writes the number, for example WARNING as 1.
        /// </summary>
        [JsonProperty("Status")]
        public ProductStatus Status { get; set; }

        [JsonProperty("Description")]
        public String Description { get; set; }

        [JsonProperty("CodeText")]
        public String CodeText { get; set; }

        [JsonProperty("Items")]
        public List<FavoriteProductInternal> Items { get; set; }

        public class FavoriteProductInternal
        {
            [JsonProperty("Id")]
            public String Id { get; set; }

            /// <summary>
            /// Keeps the key spelling ServisId, which must match the JSON exactly.
            /// </summary>
            [JsonProperty("ServisId")]
            public String ServisId { get; set; }

            [JsonProperty("SerialNumber")]
            public String SerialNumber { get; set; }

            [JsonProperty("Description")]
            public String Description { get; set; }

            [JsonProperty("CategoryCode")]
            public String CategoryCode { get; set; }

            [JsonProperty("CategoryName")]
            public String CategoryName { get; set; }

            [JsonProperty("Cid")]
            public String Cid { get; set; }

            [JsonProperty("ProductName")]
            public String ProductName { get; set; }

            [JsonProperty("ProductGroup")]
            public String ProductGroup { get; set; }

            [JsonProperty("ProductGroupName")]
            public String ProductGroupName { get; set; }

            [JsonProperty("Status")]
            public String Status { get; set; }

            /// <summary>
            /// The JSON key uses the spelling IsFavourite, while the C# property is IsFavorite;
            /// only the attribute decides what is read.
            /// </summary>
            [JsonProperty("IsFavourite")]
            public Boolean IsFavorite { get; set; }

            [JsonProperty("Path")]
            public String Path { get; set; }

            [JsonProperty("ManufacturingDate")]
            public String ManufacturingDate { get; set; }

            [JsonProperty("IsDownloaded")]
            public Boolean IsDownloaded { get; set; }
        }

        /// <summary>
        /// The numeric values 0, 1 and 2 are what appear on the wire, so they must not be
        /// renumbered.
        /// </summary>
        public enum ProductStatus
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2
        }
    }
}
