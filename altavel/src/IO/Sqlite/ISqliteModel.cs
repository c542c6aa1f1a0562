/*
 * Gives SQLite models a shared, settable integer Id.
 */
namespace altavel.IO.Sqlite
{
    public interface ISqliteModel
    {
        int Id { get; set; }
    }
}
