using altavel.Services.Interfaces.Api.Base;

namespace altavel.Services.Implementations.Api.Base
{
    /// <summary>
    /// Shared base for API services; holds no state or behaviour yet.
    /// </summary>
    public class BaseService : IBaseService
    {
        public BaseService()
        {
        }
    }
}
