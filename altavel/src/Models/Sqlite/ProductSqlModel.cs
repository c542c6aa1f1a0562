using altavel.Enums;
using altavel.IO.Sqlite;
using SQLite;

namespace altavel.Models.Sqlite
{
    /// <summary>
    /// A product the user registers, kept in the local database until it is confirmed.
    /// </summary>
    public class ProductSqlModel : ISqliteModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string CID { get; set; }

        public string Name { get; set; }

        public string Parent { get; set; }

        public string Category { get; set; }

        public InstallationStatus Status { get; set; }
    }
}
