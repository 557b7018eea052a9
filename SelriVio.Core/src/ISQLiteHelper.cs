/*
 * Lets each platform supply a SQLite connection for a given database file name.
 */
using SQLite;

namespace SelriVio.Core
{
    public interface ISQLiteHelper
    {
        SQLiteConnection GetConnection(string dbFileName);
    }
}
