using System;
using altavel.Services.Interfaces.Api.Base;

namespace altavel.Services.Implementations.Api.Base
{
    /// <summary>
    /// Shared base for API services.
    /// </summary>
    public class BaseService : IBaseService
    {
        public BaseService()
        {
        }

        /// <summary>
        /// Escapes a value for the query inside a url= parameter, which is decoded once with the
        /// outer query and once more with the inner one, so a "+" or "&amp;" in an email arrives
        /// as typed.
        /// </summary>
        protected static string EscapeInner(string value)
        {
            return Uri.EscapeDataString(Uri.EscapeDataString(value ?? ""));
        }
    }
}
