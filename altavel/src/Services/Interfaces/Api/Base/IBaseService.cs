namespace altavel.Services.Interfaces.Api.Base
{
    /// <summary>
    /// Marks the API service interfaces; App registers every BaseService by the interfaces it
    /// implements.
    /// </summary>
    public interface IBaseService
    {
    }
}
