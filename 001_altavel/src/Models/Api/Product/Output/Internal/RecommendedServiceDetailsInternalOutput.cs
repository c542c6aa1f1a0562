namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// Details of one recommended service. No field of the item is read by the app yet.
    /// </summary>
    public class RecommendedServiceDetailsInternalOutput
    {
        public RecommendedServiceDetailsInternal Item { get; set; }

        public string Description { get; set; }

        public class RecommendedServiceDetailsInternal
        {
        }
    }
}
