namespace altavel.Models.Api.User.Output
{
    /// <summary>
    /// Answer to creating an external user. The callers only pass it on; none of its fields is
    /// read.
    /// </summary>
    public class UserCreateExternalOutput
    {
    }
}
