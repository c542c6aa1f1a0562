using System.Threading.Tasks;
using altavel.Models.Sqlite;
using SQLite;

namespace altavel.IO.Sqlite
{
    /// <summary>
    /// The app's local SQLite database (sqlite-net), holding the products the user registers.
    /// </summary>
    public class LocalDB
    {
        private readonly SQLiteAsyncConnection _database;

        /// <summary>
        /// Opens (or creates) the database file and makes sure the product table exists. The
        /// connection runs its work on the thread pool, so waiting here does not block on the
        /// UI thread's context.
        /// </summary>
        public LocalDB(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            _database.CreateTableAsync<ProductSqlModel>().Wait();
        }

        /// <summary>
        /// Inserts a new product (Id 0, which then gets its generated id) or updates a stored
        /// one. Returns the number of rows written.
        /// </summary>
        public Task<int> SaveItemAsync(ProductSqlModel item)
        {
            if (item.Id != 0)
            {
                return _database.UpdateAsync(item);
            }
            return _database.InsertAsync(item);
        }
    }
}
