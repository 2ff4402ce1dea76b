using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using DrariLin.Example;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrariLin.Tests
{
    /// <summary>Starts the SQL Server stand-in once, on the port of the config, with a new database.</summary>
    public static class Database
    {
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["K2ConnectString"].ConnectionString);
            string file = Path.Combine(Path.GetTempPath(), "drarilin-tests-" + Guid.NewGuid() + ".db");
            new TdsServer(file, int.Parse(builder.DataSource.Split(',')[1])).Start();
            Program.ApplySchemaIfNew();
            return true;
        });

        public static void Start()
        {
            var started = Started.Value;
        }
    }
}
