/*
 * Sets up the one database that every test shares. The first Start backs it with a new temporary
 * file, deleted when the application domain unloads, then applies the schema, sets up the
 * container and seeds the family through the example's own methods. Tests run one at a time
 * because they all share that database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.DataHelper;
using DrariLin.Core.Services;
using DrariLin.Example;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrariLin.Tests
{
    /// <summary>Starts the SQL Server stand-in once, on the port of the config, with a new database.</summary>
    public static class Database
    {
        /// <summary>
        /// Lazy runs this once, however many tests call Start. The data source must read host,port,
        /// since the port is taken from the text after the comma.
        /// </summary>
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["K2ConnectString"].ConnectionString);
            string file = Path.Combine(Path.GetTempPath(), "drarilin-tests-" + Guid.NewGuid() + ".db");
            new TdsServer(file, int.Parse(builder.DataSource.Split(',')[1])).Start();
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => File.Delete(file);
            Program.ApplySchemaIfNew();
            Program.InitializeContainer(Program.BuildSessionFactory());
            Family = Program.SaveFamily();
            return true;
        });

        /// <summary>The example's family: An, Bình, Cúc, Dung and Đức.</summary>
        public static IList<Giaphathanhvien> Family { get; private set; }

        public static void Start()
        {
            var started = Started.Value;
        }

        public static void Run(Action<IK2Service> work)
        {
            Program.InUnitOfWork(service =>
            {
                work(service);
                return 0;
            });
        }

        /// <summary>
        /// All rows are deleted from each table in the order given.
        /// </summary>
        public static void Clear(params string[] tables)
        {
            foreach (string table in tables)
            {
                DataFactory.ExecuteNonQuery("DELETE FROM " + table);
            }
        }
    }
}
