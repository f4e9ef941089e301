// Stand-in for Mono.Data.Sqlite: hands on to the served package Microsoft.Data.Sqlite.
using System.IO;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(connectionString)
        {
        }

        public static void CreateFile(string path)
        {
            File.WriteAllBytes(path, new byte[0]);
        }
    }
}
