/*
 * Returns a base URL string through a single Get method.
 */
namespace altavel.Services.Interfaces
{
    public interface IBaseUrl
    {
        string Get();
    }
}
