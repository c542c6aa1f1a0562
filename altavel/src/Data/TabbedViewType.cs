/*
 * Lists five tabbed view kinds: details, documents, products, contracts and statistics.
 */
namespace altavel.Data
{
    public enum TabbedViewType
    {
        Details,
        Documents,
        Products,
        Contracts,
        Statistics
    }
}
