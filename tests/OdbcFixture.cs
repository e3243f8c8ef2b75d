using System;
using System.Data.Odbc;
using System.IO;
using Xunit;

namespace Infralution.VirtualData.Tests
{
    /// <summary>
    /// Points unixODBC and Mono's registry at a folder of the tests' own (unixODBC reads
    /// ODBCSYSINI once per process, so every test class is in this collection) and makes
    /// SQLite databases to test on.
    /// </summary>
    public class OdbcFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "vdo-tests-" + Guid.NewGuid().ToString("N"));

        public OdbcFixture()
        {
            Directory.CreateDirectory(Folder);
            string setup = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/odbcsetup/libodbcsetup.so"));
            File.WriteAllText(Path.Combine(Folder, "odbcinst.ini"), "[SQLite3]\nDriver=libsqlite3odbc.so\n\n" +
                "[Microsoft Access Driver (*.MDB)]\nDriver=libmdbodbc.so\nSetup=" + setup + "\n");
            File.WriteAllText(Path.Combine(Folder, "odbc.ini"), "");
            Environment.SetEnvironmentVariable("ODBCSYSINI", Folder);
            Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(Folder, "user-odbc.ini"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>A new SQLite database holding the given statements; returns its connection string.</summary>
        public string CreateDatabase(params string[] statements)
        {
            string connectionString = "Driver=SQLite3;Database=" + Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".db");
            Execute(connectionString, statements);
            return connectionString;
        }

        public static object Execute(string connectionString, params string[] statements)
        {
            object result = null;
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                foreach (string statement in statements)
                    result = new OdbcCommand(statement, connection).ExecuteScalar();
            }
            return result;
        }
    }

    [CollectionDefinition("ODBC")]
    public class OdbcCollection : ICollectionFixture<OdbcFixture>
    {
    }
}
