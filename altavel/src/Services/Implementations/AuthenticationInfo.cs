namespace altavel.Services.Implementations
{
    /// <summary>
    /// What a sign-in through IADAuth gives back.
    /// </summary>
    public class AuthenticationInfo
    {
        public string AccessToken { get; set; }
    }
}
