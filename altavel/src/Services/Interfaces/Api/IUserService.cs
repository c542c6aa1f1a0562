/*
 * Declares async user lookups: the current user's session info, which takes no arguments, and
 * details for the user whose email is passed in.
 */
using System.Threading.Tasks;
using altavel.Services.Interfaces.Api.Base;
using altavel.Models;
using altavel.Models.Api.User.Output;

namespace altavel.Services.Interfaces.Api
{
    public interface IUserService : IBaseService
    {
        Task<UserSession> GetUserInfo();

        Task<UserDetailsOutput> GetUserDetails(string userEmailToCheck);
    }
}
