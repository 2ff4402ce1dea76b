/*
 * Checks DataFactory's static helpers and DataTransaction against the ConfigParam table, calling
 * each with no parameters, one DataParameter, an array and an ArrayList. Each test writes only
 * keys under its own prefix (df., sp., tx.) and expects exact counts under it, so the counts hold
 * only while those keys start out absent, as in the new database Database.Start creates. Released
 * wraps the calls whose connection handling is asserted.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using DrariLin.Core.DataHelper;
using Xunit;

namespace DrariLin.Tests
{
    public class DataFactoryTests
    {
        public DataFactoryTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test, while the
            // database starts only on the first.
            Database.Start();
        }

        private const string Insert = "INSERT INTO ConfigParam (ConfigKey, ConfigValue) VALUES (@key, @value)";

        private static DataParameter Key(string key)
        {
            return new DataParameter("@key", key);
        }

        private static Guid PooledConnectionId()
        {
            // Opens a connection with the K2ConnectString configuration key and reports
            // ClientConnectionId, which names the physical connection. Leaving the using returns
            // that connection to the pool.
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["K2ConnectString"].ConnectionString))
            {
                connection.Open();
                return connection.ClientConnectionId;
            }
        }

        /// <summary>Runs the call and asserts that it gave its connection back to the pool, which hands it out again.</summary>
        private static T Released<T>(Func<T> call)
        {
            // The pool hands an idle connection out again. If the call closed its connection, the
            // second open gets the same one as the first; if the call kept it, the pool opens
            // another and the ids differ. Being in finally, the check also covers calls that
            // throw.
            Guid id = PooledConnectionId();
            try
            {
                return call();
            }
            finally
            {
                Assert.Equal(id, PooledConnectionId());
            }
        }

        [Fact]
        public void SqlTextInEachParameterForm()
        {
            // 5000 characters is more than the 4000 an NVARCHAR(n) parameter carries, and the
            // scalar query below reads it back whole.
            string longText = new string('x', 5000);
            Assert.Equal(1, DataFactory.ExecuteNonQuery("INSERT INTO ConfigParam (ConfigKey, ConfigValue) VALUES (@key, N'một')", Key("df.1")));
            Assert.Equal(1, DataFactory.ExecuteNonQuery(Insert, new[] { Key("df.2"), new DataParameter("@value", longText) { NText = true } }));
            Assert.Equal(1, DataFactory.ExecuteNonQuery(Insert, new ArrayList { Key("df.3"), new DataParameter("@value", "ba") { NText = true } }));
            Assert.Equal(2, DataFactory.ExecuteNonQuery("UPDATE ConfigParam SET ConfigValue = 'hai' WHERE ConfigKey IN ('df.1', 'df.3')"));

            Assert.Equal(3, DataFactory.ExecuteScalar("SELECT COUNT(*) FROM ConfigParam WHERE ConfigKey LIKE 'df.%'"));
            Assert.Equal(longText, DataFactory.ExecuteScalar("SELECT ConfigValue FROM ConfigParam WHERE ConfigKey = @key", Key("df.2")));
            Assert.Equal("hai", DataFactory.ExecuteScalar("SELECT ConfigValue FROM ConfigParam WHERE ConfigKey = @key", new[] { Key("df.3") }));
            // A query that finds no row gives null here.
            Assert.Null(DataFactory.ExecuteScalar("SELECT ConfigValue FROM ConfigParam WHERE ConfigKey = @key", new ArrayList { Key("none") }));

            string select = "SELECT ConfigKey, ConfigValue FROM ConfigParam WHERE ConfigKey LIKE @key ORDER BY ConfigKey";
            Assert.Equal(3, DataFactory.SelectTable("SELECT * FROM ConfigParam WHERE ConfigKey LIKE 'df.%'").Rows.Count);
            Assert.Equal("hai", DataFactory.SelectTable(select, Key("df.1")).Rows[0]["ConfigValue"]);
            Assert.Equal(3, DataFactory.SelectTable(select, new[] { Key("df.%") }).Rows.Count);
            Assert.Equal("df.3", DataFactory.SelectTable(select, new ArrayList { Key("df.%") }).Rows[2]["ConfigKey"]);

            // LoadPage takes a start row and a row count. From the ordered keys df.1, df.2, df.3,
            // start 1 with count 5 skips df.1 and gives the other two; start 2 gives df.3 alone;
            // start 0 with count 2 gives the first two.
            var page = DataFactory.LoadPage(select, 1, 5, Key("df.%"));
            Assert.Equal(new object[] { "df.2", "df.3" }, new[] { page.Rows[0][0], page.Rows[1][0] });
            Assert.Single(DataFactory.LoadPage("SELECT * FROM ConfigParam WHERE ConfigKey LIKE 'df.%' ORDER BY ConfigKey", 2, 5).Rows);
            Assert.Equal(2, DataFactory.LoadPage(select, 0, 2, new[] { Key("df.%") }).Rows.Count);
            Assert.Equal("df.3", DataFactory.LoadPage(select, 2, 2, new ArrayList { Key("df.%") }).Rows[0][0]);
        }

        [Fact]
        public void StoredProceduresWithAndWithoutParameters()
        {
            DataFactory.ExecuteNonQuery(Insert, new[] { Key("sp.a"), new DataParameter("@value", "1") });
            DataFactory.ExecuteNonQuery(Insert, new[] { Key("sp.b"), new DataParameter("@value", "2") });
            // ConfigByPrefix defaults its prefix to sp., so calls without parameters see both sp.a
            // and sp.b.
            DataFactory.ExecuteNonQuery(@"CREATE PROCEDURE ConfigByPrefix @prefix NVARCHAR(50) = N'sp.'
                AS BEGIN SELECT ConfigKey, ConfigValue FROM ConfigParam WHERE ConfigKey LIKE CONCAT(@prefix, '%') ORDER BY ConfigKey; END");
            DataFactory.ExecuteNonQuery(@"CREATE PROCEDURE SetConfig @key NVARCHAR(50), @value NVARCHAR(MAX)
                AS UPDATE ConfigParam SET ConfigValue = @value WHERE ConfigKey LIKE @key");
            DataFactory.ExecuteNonQuery("CREATE PROCEDURE DeleteConfig @key NVARCHAR(50) AS DELETE FROM ConfigParam WHERE ConfigKey = @key");
            var prefix = new DataParameter("@prefix", "sp.b");

            // ExecuteScalarSP gives the first column of the first row: sp.a under the default
            // prefix, sp.b for the prefix sp.b, and null when no key matches.
            Assert.Equal("sp.a", DataFactory.ExecuteScalarSP("ConfigByPrefix"));
            Assert.Equal("sp.b", DataFactory.ExecuteScalarSP("ConfigByPrefix", prefix));
            Assert.Equal("sp.b", DataFactory.ExecuteScalarSP("ConfigByPrefix", new[] { prefix }));
            Assert.Null(DataFactory.ExecuteScalarSP("ConfigByPrefix", new ArrayList { new DataParameter("@prefix", "none") }));

            // The pattern sp.% sets both rows to 3; the next call then sets sp.a alone to 4, which
            // the readers below see.
            Assert.Equal(2, DataFactory.ExecuteNonQuerySP("SetConfig", new[] { Key("sp.%"), new DataParameter("@value", "3") }));
            Assert.Equal(1, DataFactory.ExecuteNonQuerySP("SetConfig", new ArrayList { Key("sp.a"), new DataParameter("@value", "4") }));
            // A procedure that only selects changes no rows and reports -1.
            Assert.Equal(-1, DataFactory.ExecuteNonQuerySP("ConfigByPrefix"));

            using (var reader = DataFactory.ExecuteReaderSP("ConfigByPrefix"))
            {
                Assert.True(reader.Read());
                Assert.Equal("4", reader["ConfigValue"]);
            }
            // All three readers are opened when the array is built, before any is read, and each
            // is closed in the loop. Under the prefix sp.b each holds one row, whose value is 3.
            foreach (var reader in new[] { DataFactory.ExecuteReaderSP("ConfigByPrefix", prefix),
                DataFactory.ExecuteReaderSP("ConfigByPrefix", new[] { prefix }), DataFactory.ExecuteReaderSP("ConfigByPrefix", new ArrayList { prefix }) })
            {
                Assert.True(reader.Read());
                Assert.Equal("3", reader.GetString(1));
                Assert.False(reader.Read());
                reader.Close();
            }

            Assert.Equal(2, Released(() => DataFactory.SelectTableSP("ConfigByPrefix")).Rows.Count);
            Assert.Single(Released(() => DataFactory.SelectTableSP("ConfigByPrefix", prefix)).Rows);
            Assert.Single(Released(() => DataFactory.SelectTableSP("ConfigByPrefix", new[] { prefix })).Rows);
            Assert.Single(Released(() => DataFactory.SelectTableSP("ConfigByPrefix", new ArrayList { prefix })).Rows);

            // LoadPageSP pages like LoadPage. Start 1 with count 1 skips sp.a and gives sp.b;
            // under the prefix sp.b there is one row, so start 1 gives none and count 5 gives that
            // one.
            Assert.Equal("sp.b", Released(() => DataFactory.LoadPageSP("ConfigByPrefix", 1, 1)).Rows[0][0]);
            Assert.Equal("sp.b", Released(() => DataFactory.LoadPageSP("ConfigByPrefix", 0, 1, prefix)).Rows[0][0]);
            Assert.Empty(Released(() => DataFactory.LoadPageSP("ConfigByPrefix", 1, 1, new[] { prefix })).Rows);
            Assert.Single(Released(() => DataFactory.LoadPageSP("ConfigByPrefix", 0, 5, new ArrayList { prefix })).Rows);

            Assert.Equal(1, DataFactory.ExecuteNonQuerySP("DeleteConfig", Key("sp.a")));
            Assert.Equal("sp.b", DataFactory.ExecuteScalarSP("ConfigByPrefix"));
        }

        [Fact]
        public void UnknownTableOrProcedureThrowsSqlException()
        {
            // Released sits inside Assert.Throws, so a failing command must still give its
            // connection back and its SqlException has to come out unchanged.
            Assert.Throws<SqlException>(() => Released(() => DataFactory.ExecuteNonQuery("UPDATE NoSuchTable SET A = 1")));
            var ex = Assert.Throws<SqlException>(() => Released(() => DataFactory.ExecuteScalarSP("NoSuchProcedure")));
            Assert.Contains("Could not find stored procedure 'NoSuchProcedure'", ex.Message);
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            // The transaction sees its own uncommitted rows. The update sets each tx. row's value
            // to the pattern tx.%, and the selects and pages count those three rows before Commit.
            var transaction = new DataTransaction();
            transaction.BeginTransaction();
            Assert.Equal(1, transaction.Execute("INSERT INTO ConfigParam (ConfigKey, ConfigValue) VALUES ('tx.1', 'a')"));
            Assert.Equal(1, transaction.Execute(Insert, new[] { Key("tx.2"), new DataParameter("@value", "b") { NText = true } }));
            Assert.Equal(1, transaction.Execute(Insert, new ArrayList { Key("tx.3"), new DataParameter("@value", "c") }));
            Assert.Equal(3, transaction.Execute("UPDATE ConfigParam SET ConfigValue = @key WHERE ConfigKey LIKE @key", Key("tx.%")));

            string select = "SELECT ConfigKey FROM ConfigParam WHERE ConfigKey LIKE @key ORDER BY ConfigKey";
            Assert.Equal(3, transaction.Select("SELECT * FROM ConfigParam WHERE ConfigKey LIKE 'tx.%'").Rows.Count);
            Assert.Equal("tx.2", transaction.Select(select, Key("tx.2")).Rows[0][0]);
            Assert.Equal(3, transaction.Select(select, new[] { Key("tx.%") }).Rows.Count);
            Assert.Equal("tx.3", transaction.LoadPage("SELECT ConfigKey FROM ConfigParam WHERE ConfigKey LIKE 'tx.%' ORDER BY ConfigKey", 2, 5).Rows[0][0]);
            Assert.Equal("tx.2", transaction.LoadPage(select, 1, 1, Key("tx.%")).Rows[0][0]);
            Assert.Equal(2, transaction.LoadPage(select, 1, 5, new[] { Key("tx.%") }).Rows.Count);
            transaction.Commit();
            Assert.Equal("tx.%", DataFactory.ExecuteScalar("SELECT ConfigValue FROM ConfigParam WHERE ConfigKey = 'tx.1'"));

            transaction = new DataTransaction();
            transaction.BeginTransaction();
            transaction.Execute("DELETE FROM ConfigParam WHERE ConfigKey LIKE 'tx.%'");
            transaction.Execute(Insert, new[] { Key("tx.4"), new DataParameter("@value", "d") });
            // Rollback undoes both the delete and the insert of tx.4, so the three committed rows
            // are counted again.
            transaction.Rollback();
            Assert.Equal(3, DataFactory.ExecuteScalar("SELECT COUNT(*) FROM ConfigParam WHERE ConfigKey LIKE 'tx.%'"));
        }
    }
}
