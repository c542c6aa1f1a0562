namespace altavel.Models.Api.Base
{
    /// <summary>
    /// The plain answer of calls that return no data (favourites, coordinates, relocation), and
    /// the shape of an error body; Code "2" means success.
    /// </summary>
    public class Response
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
