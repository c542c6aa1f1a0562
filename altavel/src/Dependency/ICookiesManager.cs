/*
 * Defines a cookie manager contract with a single Clear method.
 */
namespace altavel.Dependency
{
    public interface ICookiesManager
    {
        void Clear();
    }
}
