/*
 * This class has no members, so Newtonsoft writes it as {} and drops every key when reading.
 */
using Newtonsoft.Json;

namespace altavel.Models.Api.Product.Input
{
    public class SearchProductInFCBySerialNumberInput
    {
    }
}
