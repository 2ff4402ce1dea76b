/*
 * Static data-access helper that runs SQL text or stored procedures and returns a row count, a
 * single value, an open reader or a DataTable. Each public method except NormalizeLikeString and
 * LengNText first calls GetConnection, then opens the matching provider connection: SQL Server,
 * Oracle via System.Data.OracleClient, or OLE DB in the "ace" branches. It builds a command from
 * strSQL or a procedure name plus DataParameter values and runs it. It closes the connection,
 * except in ExecuteReaderSP, which hands the connection to the returned reader. The
 * stored-procedure methods use SqlClient whatever the platform setting is. On failure every method
 * logs, closes what it opened and rethrows.
 */
using log4net;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace DrariLin.Core.DataHelper
{
    /// <summary>
    /// DataFactory : 資料庫物件
    /// </summary>
    public class DataFactory
    {
        /// <summary>
        /// Largest character count an ntext value can hold, 2^30 - 1 = 1073741823. It is used as
        /// the parameter Size so long text is not cut short when sent.
        /// </summary>
        private const int len_ntext = 1073741823;

        /// <summary>
        /// DataFactory
        /// </summary>
        private DataFactory()
        {
            // The constructor is private, so no instance can be made outside the class and every
            // member is used statically. These assignments only reset the shared static
            // properties, and every later GetConnection call overwrites them.
            ConnectionString = "";
            DBPlatform = "";
        }

        /// <summary>
        /// Re-reads the connection string and platform code on every call. Every public method
        /// calls this first, so the static properties always reflect the current configuration
        /// rather than a value cached in this class. If the "K2ConnectString" entry is missing, the
        /// indexer yields null and reading .ConnectionString throws NullReferenceException.
        /// </summary>
        public static void GetConnection()
        {
            // The configured string is passed unchanged to whichever connection class the chosen
            // branch builds. With "ora" it must be an Oracle string, and with "ace" an OLE DB
            // string that names its provider. ConnectionString and DBPlatform are process-wide
            // static state written by every call, and each method reads them right after its own
            // GetConnection.
            ConnectionString = ConfigurationManager.ConnectionStrings["K2ConnectString"].ConnectionString;
            // Platform code that selects the provider. The switches below recognise only "sql",
            // "ora" and, in two methods, "ace". Any other value, or a missing key (null), matches
            // no case, so nothing runs and the method falls through with its initial result.
            DBPlatform = ConfigurationManager.AppSettings["db_platform"];
        }

        /// <summary>
        /// ConnectionString (ReadOnly)
        /// </summary>
        public static string ConnectionString { get; private set; }

        /// <summary>
        /// DBPlatform (ReadOnly)
        /// </summary>
		public static string DBPlatform { get; private set; }

        /// <summary>
        /// LengNText (ReadOnly)
        /// </summary>
		public static int LengNText
        {
            get
            {
                // Returns the same value as len_ntext. A caller building its own NText
                // SqlParameter can use it as Size, which matches the parameters the
                // ExecuteNonQuery overloads build.
                return len_ntext;
            }
        }

        /// <summary>
        /// Every method logs through this logger before rethrowing, so each failure appears once in
        /// the log with its message and exception.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataFactory));


        /// <summary>
        /// 執行含有參數 SQL 命令
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數</param>
        public static int ExecuteNonQuery(string strSQL, DataParameter param)
        {
            // The connections are declared outside the try so the catch can close whichever one
            // was opened. Each stays null until its own branch constructs it, which is why the
            // catch uses the null-conditional Close.
            SqlConnection destination_connection = null;
            SqlCommand destination_command = null;
            OracleConnection destination_connection2 = null;

            // count keeps 0 when DBPlatform matches no case. A 0 result can therefore mean either
            // that nothing ran or that the statement affected no rows.
            int count = 0;
            try
            {
                // If GetConnection throws, for example on a missing connection string entry, both
                // connection variables are still null. The catch then only logs and rethrows.
                GetConnection();

                // A switch on a string compares exactly and case-sensitively, so a configured
                // value of "SQL" or "sql " matches no case.
                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);

                        // Open draws a connection from the SqlClient pool when pooling is on,
                        // which is the default. The matching Close returns it to the pool rather
                        // than ending the session.
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // NText parameters get an explicit type and size instead of the type
                        // inferred from the value. A null Value throws NullReferenceException at
                        // ToString() on this path.
                        if (!param.NText)
                        {
                            // The SQL type is inferred from the runtime type of Value, so an int
                            // binds as int and a DateTime binds as datetime. Use DBNull.Value, not
                            // null, to send SQL NULL, because SqlClient does not send a parameter
                            // whose Value is null.
                            destination_command.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                        }
                        else
                        {
                            //大於7800就不能加入，會出現字串或二進位類型不一致
                            SqlParameter ntext_param = new SqlParameter();
                            ntext_param.ParameterName = param.ParameterName;
                            // Fixing the type to NText means the value is sent as ntext whatever
                            // its length, instead of as the nvarchar type inference would pick.
                            ntext_param.SqlDbType = SqlDbType.NText;
                            // With Size at the ntext maximum, a value of 8,000 or 100,000
                            // characters is sent whole rather than cut to a smaller declared size.
                            ntext_param.Size = len_ntext;
                            // ToString turns any value into text before binding, so an int 42 is
                            // sent as the ntext string "42".
                            ntext_param.Value = param.Value.ToString();
                            destination_command.Parameters.Add(ntext_param);
                        }

                        // The result is the number of rows affected by INSERT, UPDATE and DELETE.
                        // It is -1 for other statement kinds or when the batch sets NOCOUNT ON.
                        count = destination_command.ExecuteNonQuery();

                        // This Close runs only when execution succeeded. On failure, control jumps
                        // to the catch, which closes the connection instead.
                        destination_connection.Close();
                        break;

                    case "ora":
                        // Oracle binds named parameters with ":" rather than "@", so every "@" in
                        // the text is rewritten. That includes any "@" inside string literals in
                        // the SQL.
                        strSQL = strSQL.Replace("@", ":");

                        // The Oracle connection is kept in its own variable so the catch can tell
                        // it apart from the SQL Server one and close only what exists.
                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        OracleCommand destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        // This writes the ":" name back onto the caller's DataParameter. Reusing
                        // the same object for a later "sql" call would then carry the ":" form.
                        param.ParameterName = param.ParameterName.Replace("@", ":");

                        // The NText handling is not applied on Oracle; the value is bound as
                        // given.
                        destination_command2.Parameters.Add(new OracleParameter(param.ParameterName, param.Value));

                        // This gives the same rows-affected meaning as the SQL Server branch, for
                        // the rewritten ":" statement.
                        count = destination_command2.ExecuteNonQuery();
                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs, closes the opened connection and rethrows the same exception object, so
                // callers still receive the failure after it is recorded.
                Logger.Error(ex.Message, ex);
                // Close on a connection that is already closed does nothing. The catch can
                // therefore call it whether the failure happened before or after the branch's own
                // Close.
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // This is reached only when no exception escaped. It returns the provider's row count,
            // or 0 for an unmatched platform.
            return count;
        }


        /// <summary>
        /// 執行含有參數 SQL 命令
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數列表</param>
        public static int ExecuteNonQuery(string strSQL, ArrayList param)
        {
            // Works like the single-parameter overload, but every element of the list is bound to
            // one command, so the statement runs once with all of them.
            SqlConnection destination_connection = null;
            SqlCommand destination_command = null;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2 = null;

            int count = 0;
            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);

                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // param.Count is read after the connection is already open. A null list
                        // throws NullReferenceException here, and the catch closes that
                        // connection. An empty list runs the statement with no parameters.
                        for (int i = 0; i < param.Count; i++)
                        {
                            // The explicit cast throws InvalidCastException for any element that
                            // is not a DataParameter. That stops the whole call before anything is
                            // executed.
                            DataParameter data_param = (DataParameter)param[i];

                            // Each element is checked on its own. A list with one NText entry and
                            // two plain ones yields one fixed-size ntext parameter and two
                            // inferred ones.
                            if (!data_param.NText)
                            {
                                destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                            }
                            else
                            {
                                //大於7800就不能加入，會出現字串或二進位類型不一致
                                SqlParameter ntext_param = new SqlParameter();
                                ntext_param.ParameterName = data_param.ParameterName;
                                ntext_param.SqlDbType = SqlDbType.NText;
                                ntext_param.Size = len_ntext;
                                ntext_param.Value = data_param.Value.ToString();
                                destination_command.Parameters.Add(ntext_param);
                            }
                        }

                        // One execution covers the whole list of parameters. The count is for the
                        // single statement text, not per element.
                        count = destination_command.ExecuteNonQuery();

                        destination_connection.Close();
                        break;

                    case "ora":
                        // Example: "UPDATE t SET a = @a WHERE id = @id" becomes "UPDATE t SET a =
                        // :a WHERE id = :id", and the renamed parameters below must match these
                        // placeholders.
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        // A foreach with a typed loop variable casts each ArrayList element to
                        // DataParameter. A foreign element type fails the same way as the explicit
                        // cast on the sql branch.
                        foreach (DataParameter data_param in param)
                        {
                            // Renames each caller-owned DataParameter in place. The list passed in
                            // keeps the ":" names after this call.
                            data_param.ParameterName = data_param.ParameterName.Replace("@", ":");

                            // NText flags have no effect on this branch; each value is bound with
                            // the type OracleParameter infers.
                            destination_command2.Parameters.Add(new OracleParameter(data_param.ParameterName, data_param.Value));
                        }

                        // The statement runs once, after all list elements have been bound.
                        count = destination_command2.ExecuteNonQuery();
                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                // The catch closes whichever connection the failing branch opened. The other
                // variable is still null and is skipped.
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            return count;
        }


        /// <summary>
        /// 執行不含參數 SQL 命令
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        public static int ExecuteNonQuery(string strSQL)
        {
            // This overload binds no parameters, so any values must already be inside strSQL. Text
            // put there must already be escaped, for example with NormalizeLikeString for LIKE
            // patterns.
            SqlConnection destination_connection = null;
            OracleConnection destination_connection2 = null;
            OleDbConnection oledb = null;
            int count = 0;

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);

                        destination_connection.Open();

                        // The command is created inline and not kept, because only its row count
                        // is needed.
                        count = new SqlCommand(strSQL, destination_connection).ExecuteNonQuery();

                        destination_connection.Close();
                        break;

                    case "ora":
                        // The rewrite runs even though nothing is bound, so any "@" in the text,
                        // including inside string literals, reaches Oracle as ":".
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        count = new OracleCommand(strSQL, destination_connection2).ExecuteNonQuery();

                        destination_connection2.Close();
                        break;

                    // The OLE DB command text is sent unchanged, with no "@" rewriting.
                    case "ace":

                        // OleDbConnection receives the same configured string, so with "ace" that
                        // string must be in OLE DB form, naming its provider.
                        oledb = new OleDbConnection(ConnectionString);
                        oledb.Open();
                        // CreateCommand returns a command already tied to oledb, so no Connection
                        // assignment is needed before setting the text.
                        OleDbCommand cmd = oledb.CreateCommand();
                        cmd.CommandText = strSQL;
                        // The OLE DB text is executed as written, with no parameter binding and no
                        // placeholder rewriting.
                        count = cmd.ExecuteNonQuery();
                        oledb.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                // Three connection variables exist because any of the three branches may be the
                // one that opened a connection before the failure.
                oledb?.Close();
                throw ex;
            }

            return count;
        }

        /// <summary>
        /// 執行含有參數 SQL 命令
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數</param>
        public static int ExecuteNonQuery(string strSQL, DataParameter[] param)
        {
            // Works like the list overload but takes an array, indexed directly, so no casting is
            // involved.
            SqlConnection destination_connection = null;
            SqlCommand destination_command = null;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2 = null;

            // One loop counter serves both branches, because only one case runs per call.
            int i;
            int count = 0;
            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);

                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // A null array throws NullReferenceException at param.Length after the
                        // connection has opened, and the catch closes it. An empty array binds
                        // nothing.
                        for (i = 0; i < param.Length; i++)
                        {
                            // A null element throws NullReferenceException at param[i].NText;
                            // elements before it have already been added, but nothing has run yet.
                            if (!param[i].NText)
                            {
                                destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                            }
                            else
                            {
                                //大於7800就不能加入，會出現字串或二進位類型不一致
                                SqlParameter ntext_param = new SqlParameter();
                                ntext_param.ParameterName = param[i].ParameterName;
                                ntext_param.SqlDbType = SqlDbType.NText;
                                ntext_param.Size = len_ntext;
                                ntext_param.Value = param[i].Value.ToString();
                                destination_command.Parameters.Add(ntext_param);
                            }
                        }

                        // The statement runs once with all array elements bound.
                        count = destination_command.ExecuteNonQuery();

                        destination_connection.Close();
                        break;

                    case "ora":
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        for (i = 0; i < param.Length; i++)
                        {
                            // Renames the caller's array elements in place, as the list overload
                            // does.
                            param[i].ParameterName = param[i].ParameterName.Replace("@", ":");

                            destination_command2.Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                        }

                        // The Oracle statement runs after every element has been renamed and
                        // bound, so a failure halfway through binding leaves the earlier elements
                        // renamed.
                        count = destination_command2.ExecuteNonQuery();
                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            return count;
        }

        /// <summary>
        /// 傳回資料集中的第1筆記錄
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        public static object ExecuteScalar(string strSQL)
        {
            SqlConnection destination_connection = null;
            OracleConnection destination_connection2 = null;
            // return_value stays null if DBPlatform matches no case. That is the same value
            // ExecuteScalar gives when the query returns no rows, so the result alone cannot tell
            // the two apart.
            object return_value = null;

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);

                        destination_connection.Open();
                        // ExecuteScalar returns the first column of the first row and discards
                        // everything else. A NULL cell comes back as DBNull.Value, not null. For
                        // "SELECT COUNT(*) FROM t" the result is a boxed int.
                        return_value = new SqlCommand(strSQL, destination_connection).ExecuteScalar();

                        destination_connection.Close();
                        break;

                    case "ora":
                        // No parameters are bound here, so the rewrite only changes text that
                        // happens to contain "@".
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();
                        // The result follows the same first-column, first-row rule on Oracle, with
                        // Oracle's own type for numbers.
                        return_value = new OracleCommand(strSQL, destination_connection2).ExecuteScalar();

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // The result is returned as object; callers cast or convert it and must check for null
            // and DBNull.Value first.
            return return_value;
        }

        /// <summary>
        /// 傳回資料集中的第1筆記錄
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數列表</param>
        public static object ExecuteScalar(string strSQL, ArrayList param)
        {
            // Unlike the parameterised ExecuteNonQuery overloads, this method ignores NText flags.
            // Every element is bound with the type SqlClient infers from its value.
            SqlConnection destination_connection = null;
            SqlCommand destination_command = null;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2 = null;
            object return_value = null;

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // Each element becomes one named SqlParameter. A non-DataParameter element
                        // throws InvalidCastException during the loop.
                        foreach (DataParameter data_param in param)
                        {
                            destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                        }

                        // Only the first cell is kept, even if the query returns several rows or
                        // columns.
                        return_value = destination_command.ExecuteScalar();

                        destination_connection.Close();
                        break;

                    case "ora":
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        // The loop renames and binds each element in one pass, so the text and the
                        // names end in the same ":" form.
                        foreach (DataParameter data_param in param)
                        {
                            // Mutates the caller's parameter names to the ":" form.
                            data_param.ParameterName = data_param.ParameterName.Replace("@", ":");

                            destination_command2.Parameters.Add(new OracleParameter(data_param.ParameterName, data_param.Value));
                        }

                        // The query runs once after all elements are bound.
                        return_value = destination_command2.ExecuteScalar();
                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            return return_value;
        }

        /// <summary>
        /// 傳回資料集中的第1筆記錄
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數</param>
        public static object ExecuteScalar(string strSQL, DataParameter param)
        {
            // This is the single-parameter form of ExecuteScalar, with no NText handling on either
            // branch.
            SqlConnection destination_connection = null;
            OracleConnection destination_connection2 = null;
            object return_value = null;

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        SqlCommand destination_command = new SqlCommand(strSQL, destination_connection);

                        // A null param throws NullReferenceException here while the connection is
                        // already open. The catch closes it before rethrowing.
                        destination_command.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));

                        return_value = destination_command.ExecuteScalar();

                        destination_connection.Close();
                        break;

                    case "ora":
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        OracleCommand destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        // Writes the ":" name back onto the caller's object.
                        param.ParameterName = param.ParameterName.Replace("@", ":");

                        destination_command2.Parameters.Add(new OracleParameter(param.ParameterName, param.Value));

                        // A missing row gives null and a NULL cell gives DBNull.Value, as on the
                        // SQL Server branch.
                        return_value = destination_command2.ExecuteScalar();

                        destination_connection2.Close();

                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // Returns null both for an empty result and for an unmatched platform.
            return return_value;
        }

        /// <summary>
        /// 傳回資料集中的第1筆記錄
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數列表</param>
        public static object ExecuteScalar(string strSQL, DataParameter[] param)
        {
            SqlConnection destination_connection = null;
            SqlCommand destination_command = null;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2 = null;
            // This array form of ExecuteScalar binds the elements in array order. SqlClient
            // matches them to placeholders by name, not by position.
            int i;
            object return_value = null;

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // Every element is added unconditionally. An empty array runs the query as
                        // if it had no parameters.
                        for (i = 0; i < param.Length; i++)
                        {
                            destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                        }

                        // Placeholders in strSQL with no matching element make SQL Server report
                        // an undeclared variable when the command executes.
                        return_value = destination_command.ExecuteScalar();

                        destination_connection.Close();
                        break;

                    case "ora":
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);

                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        // Elements are renamed as they are bound, so a failure partway leaves only
                        // the earlier elements renamed.
                        for (i = 0; i < param.Length; i++)
                        {
                            // Mutates the caller's array elements to the ":" form.
                            param[i].ParameterName = param[i].ParameterName.Replace("@", ":");

                            destination_command2.Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                        }

                        // The first cell of the Oracle result is returned, as on the SQL Server
                        // branch.
                        return_value = destination_command2.ExecuteScalar();
                        destination_connection2.Close();
                        break;
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            return return_value;
        }

        /// <summary>
        /// 執行無參數之預儲程序, 並傳回第一筆記錄
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        public static object ExecuteScalarSP(string storedProcedure)
        {
            // The SP methods have no platform switch. They open a SqlConnection with the
            // configured string whatever DBPlatform holds, so that string must be a SQL Server one
            // for them to connect.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            object return_value = null;

            try
            {
                GetConnection();

                // GetConnection is still needed here, only for ConnectionString; DBPlatform is
                // read but not used by this method.
                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                // With CommandType.StoredProcedure, CommandText must be the procedure name alone,
                // not an EXEC statement.
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // The scalar is the first column of the first row of the procedure's first result
                // set. The procedure's RETURN value and OUTPUT parameters are not read.
                return_value = destination_command.ExecuteScalar();

                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // null means the procedure produced no rows, and DBNull.Value means its first cell was
            // NULL.
            return return_value;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回第一筆記錄
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static object ExecuteScalarSP(string storedProcedure, DataParameter param)
        {
            // Parameters keep SqlParameter's default Input direction. Values that the procedure
            // returns through OUTPUT parameters are not retrieved by this method.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            object return_value = null;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // With CommandType.StoredProcedure, arguments are passed by name, so ParameterName
                // must match a parameter declared by the procedure.
                destination_command.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));

                // The procedure runs once with its single named argument. Only the first cell of
                // its first result set is returned.
                return_value = destination_command.ExecuteScalar();

                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return return_value;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回第一筆記錄
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static object ExecuteScalarSP(string storedProcedure, DataParameter[] param)
        {
            // This array form of ExecuteScalarSP calls the procedure once with every element as a
            // named argument.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            int i;
            object return_value = null;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // The call binds by name, so the array order need not match the order in the
                // procedure's declaration.
                for (i = 0; i < param.Length; i++)
                {
                    destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                }

                // A procedure that returns no result set gives null here even if it ran
                // successfully.
                return_value = destination_command.ExecuteScalar();

                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return return_value;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回第一筆記錄
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static object ExecuteScalarSP(string storedProcedure, ArrayList param)
        {
            // This list form of ExecuteScalarSP behaves the same as the array form, but casts each
            // element from the ArrayList.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            object return_value = null;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // An element that is not a DataParameter throws InvalidCastException before the
                // procedure is called.
                foreach (DataParameter data_param in param)
                {
                    destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                }

                // The procedure runs only after all list elements have been bound.
                return_value = destination_command.ExecuteScalar();

                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return return_value;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回 DataReader
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        public static SqlDataReader ExecuteReaderSP(string storedProcedure)
        {
            // Unlike the other methods, the success path here leaves the connection open. The
            // returned reader owns it, and the caller must close or dispose the reader to release
            // it.
            SqlConnection destination_connection = null;
            SqlDataReader my_SqlDataReader = null;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // The same command setup as the other SP methods, in object-initializer form;
                // nothing runs until ExecuteReader.
                SqlCommand destination_command = new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure
                };

                // The connection is left open on purpose here, because the reader still needs it
                // after this method returns.
                my_SqlDataReader = destination_command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                // If ExecuteReader throws, no reader owns the connection yet, so the catch has to
                // close it here.
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // The reader is positioned before the first row. Reading past the last row does not
            // close the connection; only closing the reader does.
            return my_SqlDataReader;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回 DataReader
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static SqlDataReader ExecuteReaderSP(string storedProcedure, DataParameter param)
        {
            // This single-parameter form of ExecuteReaderSP passes the connection to the returned
            // reader, as the parameterless form does.
            SqlConnection destination_connection = null;
            SqlDataReader my_SqlDataReader = null;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // The collection initializer Parameters = { ... } calls Add on the command's
                // existing Parameters collection; it does not replace that collection.
                SqlCommand destination_command = new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure,
                    Parameters = {
                        new SqlParameter(param.ParameterName, param.Value)
                    }
                };

                // With CommandBehavior.CloseConnection, closing the returned reader also closes
                // destination_connection. This method has no other reference through which to
                // close it later.
                my_SqlDataReader = destination_command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // The caller receives an open reader and, through it, the open connection.
            return my_SqlDataReader;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回 DataReader
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static SqlDataReader ExecuteReaderSP(string storedProcedure, DataParameter[] param)
        {
            // This array form of ExecuteReaderSP passes the connection on to the returned reader.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            SqlDataReader my_SqlDataReader = null;
            int i;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // A null array throws NullReferenceException here with the connection open; the
                // catch closes it.
                for (i = 0; i < param.Length; i++)
                {
                    destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                }

                // After this call succeeds, nothing in this method touches the connection again.
                // Releasing it depends entirely on the caller closing the reader.
                my_SqlDataReader = destination_command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // A reader left unclosed keeps its connection out of the pool.
            return my_SqlDataReader;
        }

        /// <summary>
        /// 執行預儲程序, 並傳回 DataReader
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static SqlDataReader ExecuteReaderSP(string storedProcedure, ArrayList param)
        {
            // This list form of ExecuteReaderSP binds each list element before the procedure is
            // called.
            SqlConnection destination_connection = null;
            SqlCommand destination_command = null;
            SqlDataReader my_SqlDataReader = null;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // The cast happens per element, so a bad element fails before ExecuteReader, and
                // the catch closes the connection.
                foreach (DataParameter data_param in param)
                {
                    destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                }

                // The reader takes over the connection here, as in the other ExecuteReaderSP
                // overloads.
                my_SqlDataReader = destination_command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // The caller owns the returned reader and must close it.
            return my_SqlDataReader;
        }

        /// <summary>
        /// 執行預儲程序
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        public static int ExecuteNonQuerySP(string storedProcedure)
        {
            // Runs a procedure with no arguments and returns its rows-affected count.
            SqlConnection destination_connection = null;
            int count = 0;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // For a procedure, the count is the total number of rows affected by its
                // statements, or -1 when it sets NOCOUNT ON.
                count = new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure
                }.ExecuteNonQuery();

                // The connection is closed right after the procedure finishes; no result sets are
                // read.
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return count;
        }

        /// <summary>
        /// 執行預儲程序
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static int ExecuteNonQuerySP(string storedProcedure, DataParameter param)
        {
            // This single-parameter form of ExecuteNonQuerySP ignores the NText flag, unlike
            // ExecuteNonQuery.
            SqlConnection destination_connection = null;
            int count = 0;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // The initializer adds the one named argument to the new command's Parameters
                // collection before ExecuteNonQuery runs.
                count = new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure,
                    Parameters = {
                        new SqlParameter(param.ParameterName, param.Value)
                    }
                }.ExecuteNonQuery();

                // This is reached only if the procedure completed without raising an error.
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return count;
        }

        /// <summary>
        /// 執行預儲程序
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static int ExecuteNonQuerySP(string storedProcedure, DataParameter[] param)
        {
            // This array form of ExecuteNonQuerySP calls the procedure once with every element as
            // a named argument.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            int i;
            int count = 0;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // Elements are added in array order; the procedure receives them by name.
                for (i = 0; i < param.Length; i++)
                {
                    destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                }

                // One count covers the whole procedure call, not each parameter.
                count = destination_command.ExecuteNonQuery();
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return count;
        }

        /// <summary>
        /// 執行預儲程序
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static int ExecuteNonQuerySP(string storedProcedure, ArrayList param)
        {
            // This list form of ExecuteNonQuerySP casts each element from the ArrayList.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            int count = 0;

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // An element that is not a DataParameter throws InvalidCastException before the
                // procedure runs.
                foreach (DataParameter data_param in param)
                {
                    destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                }

                // This is the same rows-affected rule as the other ExecuteNonQuerySP overloads.
                count = destination_command.ExecuteNonQuery();

                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return count;
        }

        /// <summary>
        /// 執行含有參數 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="strSQL">SQL 命令 </param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        /// <param name="param">參數</param>
        public static DataTable LoadPage(string strSQL, int startRecord, int page_size, DataParameter[] param)
        {
            // Returns one page of a query's rows as a DataTable. The paging is done by the data
            // adapter, which skips startRecord rows and keeps at most page_size, not by the SQL
            // text.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2;

            int i;
            // A DataSet is used because the paging Fill overload takes a DataSet and a table name.
            // The method then returns the single table that Fill creates.
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // Each element is bound by name. NText flags are ignored here.
                        for (i = 0; i < param.Length; i++)
                        {
                            destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                        }

                        SqlDataAdapter sqlda = new SqlDataAdapter(destination_command);
                        // Example: startRecord 20 and page_size 10 over 95 rows loads rows 21 to
                        // 30, and startRecord 90 loads the last 5. page_size 0 loads every row
                        // after the start, and a negative value for either throws
                        // ArgumentException. Skipped rows are still fetched and discarded on the
                        // client.
                        sqlda.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection.Close();
                        break;

                    // The Oracle branch of LoadPage does not rewrite "@". The SQL and parameter
                    // names must already use the ":" form.
                    case "ora":
                        // The SQL text reaches Oracle unchanged, so it must already use ":"
                        // placeholders.
                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        for (i = 0; i < param.Length; i++)
                        {
                            // The names are bound exactly as given. Unlike SelectTable, this
                            // branch does not rename them to the ":" form.
                            destination_command2.Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                        }

                        OracleDataAdapter oDA = new OracleDataAdapter(destination_command2);
                        // The same start and count rules as the SQL Server branch apply to the
                        // Oracle rows.
                        oDA.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // The DataSet starts empty. If DBPlatform matches no case, no table is added and
            // Tables[0] throws IndexOutOfRangeException. With a matching platform, the "result"
            // table exists even when there are no rows.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行含有參數 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        /// <param name="param">參數列表</param>
        public static DataTable LoadPage(string strSQL, int startRecord, int page_size, ArrayList param)
        {
            // This list form of LoadPage follows the same paging rules, with each element cast
            // from the ArrayList.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2;

            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // An element that is not a DataParameter throws InvalidCastException
                        // before any rows are read.
                        foreach (DataParameter data_param in param)
                        {
                            destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                        }

                        SqlDataAdapter sqlda = new SqlDataAdapter(destination_command);
                        // The page is stored in a table named "result", which is then returned as
                        // Tables[0].
                        sqlda.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection.Close();
                        break;

                    case "ora":
                        // As in the array overload, no "@" rewrite happens here; strSQL and the
                        // names must already use ":" for Oracle.
                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        foreach (DataParameter data_param in param)
                        {
                            destination_command2.Parameters.Add(new OracleParameter(data_param.ParameterName, data_param.Value));
                        }

                        OracleDataAdapter oDA = new OracleDataAdapter(destination_command2);
                        // The Oracle rows are paged on the client in the same way as the SQL
                        // Server rows.
                        oDA.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // With an unmatched platform, Tables[0] throws here, as described in the array
            // overload.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        public static DataTable LoadPage(string strSQL, int startRecord, int page_size)
        {
            // This form of LoadPage takes no parameters, so any values must already be inside
            // strSQL.
            SqlConnection destination_connection = null;
            OracleConnection destination_connection2 = null;
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        // Fill needs only the command. The adapter runs it on the connection
                        // opened above, and that connection stays open for the Close that follows.
                        SqlDataAdapter sqlda = new SqlDataAdapter(new SqlCommand(strSQL, destination_connection));
                        sqlda.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection.Close();
                        break;

                    case "ora":
                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        OracleDataAdapter oDA = new OracleDataAdapter(new OracleCommand(strSQL, destination_connection2));
                        // Oracle text is used as given; this method does not rewrite it.
                        oDA.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // The table exists, possibly with no rows, whenever one branch ran.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行含有參數 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        /// <param name="param">參數</param>
        public static DataTable LoadPage(string strSQL, int startRecord, int page_size, DataParameter param)
        {
            // This single-parameter form of LoadPage has the same paging rules and table name.
            SqlConnection destination_connection = null;
            SqlDataAdapter destination_sqlda;
            OracleConnection destination_connection2 = null;
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        SqlCommand destination_command = new SqlCommand(strSQL, destination_connection);
                        destination_sqlda = new SqlDataAdapter(destination_command);

                        // The parameter is added after the adapter is built. This works because
                        // the adapter holds this same command object, which has its parameter by
                        // the time Fill executes it.
                        destination_command.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));

                        destination_sqlda.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection.Close();
                        break;

                    case "ora":
                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        // The parameter name is passed unchanged to OracleParameter, so it must
                        // already be in the form the Oracle text uses.
                        OracleDataAdapter oDA = new OracleDataAdapter(new OracleCommand(strSQL, destination_connection2)
                        {
                            Parameters = {
								new OracleParameter(param.ParameterName, param.Value)
							}
                        });

                        oDA.Fill(my_DataSet, startRecord, page_size, "result");

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // An unmatched platform makes Tables[0] throw here, as in the other LoadPage
            // overloads.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行含有參數 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        /// <param name="param">參數</param>
        public static DataTable LoadPageSP(string storedProcedure, int startRecord, int page_size, DataParameter param)
        {
            // Pages the first result set of a stored procedure. Like every SP method, it uses
            // SqlClient whatever DBPlatform holds.
            SqlConnection destination_connection = null;
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // The adapter receives a fully built command, so Fill runs the procedure with its
                // one named argument.
                SqlDataAdapter destination_sqlda = new SqlDataAdapter(new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure,
                    Parameters = {
                    new SqlParameter(param.ParameterName, param.Value)
                }
                });

                // Paging is applied to the procedure's first result set only. The procedure itself
                // still returns every row.
                destination_sqlda.Fill(my_DataSet, startRecord, page_size, "PAGETABLE");
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // The table is named "PAGETABLE", not "result" as in LoadPage. Callers only see this
            // in TableName, because they receive Tables[0].
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行預儲程序, 並進行分頁
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        public static DataTable LoadPageSP(string storedProcedure, int startRecord, int page_size)
        {
            // This parameterless form of LoadPageSP runs the procedure with no arguments.
            SqlConnection destination_connection = null;
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                SqlDataAdapter destination_sqlda = new SqlDataAdapter(new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure
                });

                // Example: startRecord 0 and page_size 25 returns at most the first 25 rows of the
                // procedure's first result set.
                destination_sqlda.Fill(my_DataSet, startRecord, page_size, "PAGETABLE");
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // Fill always creates "PAGETABLE" once the procedure returns a result set, so
            // Tables[0] exists even when the page is empty.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行含有參數 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        /// <param name="param">參數</param>
        public static DataTable LoadPageSP(string storedProcedure, int startRecord, int page_size, ArrayList param)
        {
            // This list form of LoadPageSP binds every element as a named procedure argument
            // before paging.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // A bad element throws InvalidCastException, and the catch closes the connection
                // opened above.
                foreach (DataParameter data_param in param)
                {
                    destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                }

                SqlDataAdapter sqlda = new SqlDataAdapter(destination_command);
                // The same skip-then-take rule as the other LoadPageSP overloads applies.
                sqlda.Fill(my_DataSet, startRecord, page_size, "PAGETABLE");
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }
            // Returns the "PAGETABLE" page.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 執行含有參數 SQL 命令, 並進行分頁
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="startRecord">資料集起始記錄(必須指定0開始)</param>
        /// <param name="page_size">傳回的記錄數</param>
        /// <param name="param">參數</param>
        public static DataTable LoadPageSP(string storedProcedure, int startRecord, int page_size, DataParameter[] param)
        {
            // This array form of LoadPageSP binds arguments in array order, but the procedure
            // receives them by name.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            int i;
            DataSet my_DataSet = new DataSet();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // A null array throws NullReferenceException here with the connection open; the
                // catch closes it.
                for (i = 0; i < param.Length; i++)
                {
                    destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                }

                SqlDataAdapter sqlda = new SqlDataAdapter(destination_command);
                // Only rows from startRecord to startRecord + page_size − 1 are kept in the table.
                sqlda.Fill(my_DataSet, startRecord, page_size, "PAGETABLE");
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }
            // Returns the page as a standalone DataTable, taken from the DataSet.
            return my_DataSet.Tables[0];
        }

        /// <summary>
        /// 取代單引號
        /// </summary>
        /// <param name="sql">取代單引號</param>
        public static string NormalizeLikeString(string sql)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal. Worked
            // example for "50%_a'b[": this step gives "50%_a''b[", and the steps below give
            // "50%_a''b[[]", "50[%]_a''b[[]" and finally "50[%][_]a''b[[]". A null sql throws
            // NullReferenceException.
            sql = sql.Replace("'", "''");
            // "[" must be escaped before "%" and "_". Those two steps add new "[" characters,
            // which a later "[" step would wrap again: "%" would end up as "[[]%]".
            sql = sql.Replace("[", "[[]");
            // In a T-SQL LIKE pattern, "[%]" matches a literal percent sign instead of any run of
            // characters.
            sql = sql.Replace("%", "[%]");
            // "[_]" matches a literal underscore instead of any single character.
            sql = sql.Replace("_", "[_]");
            // The result is meant for a LIKE pattern in literal text. Wildcards the caller wants
            // to keep, such as a leading or trailing "%", must be added after this call.
            return sql;
        }

        /// <summary>
        /// 傳回資料集 (含參數)
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數列表</param>
        public static DataTable SelectTable(string strSQL, DataParameter[] param)
        {
            // Loads the whole result of a query into a DataTable. On Oracle, the text and the
            // caller's parameter names are rewritten from "@" to ":".
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2;
            // The table starts empty. With an unmatched platform it is returned with no columns or
            // rows, whereas LoadPage throws in that case.
            DataTable my_dt = new DataTable();

            int i;

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        for (i = 0; i < param.Length; i++)
                        {
                            destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                        }

                        SqlDataAdapter sqlDataAdapter1 = new SqlDataAdapter(destination_command);
                        // Fill builds the columns from the result schema and adds every row. It
                        // leaves the explicitly opened connection open, and the Close below then
                        // releases it.
                        sqlDataAdapter1.Fill(my_dt);

                        destination_connection.Close();
                        break;

                    case "ora":
                        // Unlike LoadPage, this method rewrites the text for Oracle, so the same
                        // "@" query can be used on both platforms.
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        for (i = 0; i < param.Length; i++)
                        {
                            // Mutates the caller's array elements to the ":" form.
                            param[i].ParameterName = param[i].ParameterName.Replace("@", ":");

                            destination_command2.Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                        }

                        OracleDataAdapter oDA = new OracleDataAdapter(destination_command2);
                        // All rows are loaded. If the query returns several result sets, only the
                        // first fills my_dt.
                        oDA.Fill(my_dt);

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // The filled table is returned, or the empty one if no branch ran.
            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (不含參數)
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        public static DataTable SelectTable(string strSQL)
        {
            // This parameterless form of SelectTable supports the "sql", "ora" and "ace"
            // platforms.
            SqlConnection destination_connection = null;
            OracleConnection destination_connection2 = null;
            OleDbConnection oledbcon = null;
            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        // The adapter runs the inline command on the connection opened above.
                        SqlDataAdapter sqlda = new SqlDataAdapter(new SqlCommand(strSQL, destination_connection));
                        sqlda.Fill(my_dt);

                        destination_connection.Close();
                        break;

                    case "ora":
                        // Even with no parameters, any "@" in the text is turned into ":" on
                        // Oracle.
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        OracleDataAdapter oda = new OracleDataAdapter(new OracleCommand(strSQL, destination_connection2));
                        oda.Fill(my_dt);

                        destination_connection2.Close();
                        break;

                    // The OLE DB text is passed through unchanged.
                    case "ace":

                        // The configured string is used as an OLE DB connection string in this
                        // branch.
                        oledbcon = new OleDbConnection(ConnectionString);
                        oledbcon.Open();
                        OleDbCommand cmd = oledbcon.CreateCommand();
                        cmd.CommandText = strSQL;
                        // The command is given to the adapter through SelectCommand instead of the
                        // constructor; Fill runs cmd either way.
                        OleDbDataAdapter oledbAdapter = new OleDbDataAdapter();
                        oledbAdapter.SelectCommand = cmd;
                        oledbAdapter.Fill(my_dt);
                        oledbcon.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                // The OLE DB connection is closed in the catch too, because the "ace" branch may
                // have opened it.
                oledbcon?.Close();
                throw ex;
            }

            // With an unmatched platform, this returns an empty table with no columns.
            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (含參數)
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數列表</param>
        public static DataTable SelectTable(string strSQL, ArrayList param)
        {
            // This list form of SelectTable binds every element, and on Oracle renames each one in
            // place.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            OracleConnection destination_connection2 = null;
            OracleCommand destination_command2;

            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        destination_command = new SqlCommand(strSQL, destination_connection);

                        // Each element is cast from the ArrayList; a foreign type throws before
                        // the query runs.
                        foreach (DataParameter data_param in param)
                        {
                            destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                        }

                        SqlDataAdapter sqlDataAdapter1 = new SqlDataAdapter(destination_command);
                        // The complete result is read into my_dt; there is no paging here.
                        sqlDataAdapter1.Fill(my_dt);

                        destination_connection.Close();
                        break;

                    case "ora":
                        // Example: "SELECT * FROM t WHERE id = @id" becomes "SELECT * FROM t WHERE
                        // id = :id".
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        foreach (DataParameter data_param in param)
                        {
                            // Renames the caller's list elements in place.
                            data_param.ParameterName = data_param.ParameterName.Replace("@", ":");

                            destination_command2.Parameters.Add(new OracleParameter(data_param.ParameterName, data_param.Value));
                        }

                        OracleDataAdapter oda = new OracleDataAdapter(destination_command2);
                        // The Oracle rows fill the same table that the SQL Server branch would
                        // fill.
                        oda.Fill(my_dt);

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (含參數)
        /// </summary>
        /// <param name="strSQL">SQL 命令</param>
        /// <param name="param">參數</param>
        public static DataTable SelectTable(string strSQL, DataParameter param)
        {
            // This single-parameter form of SelectTable renames the caller's object to the ":"
            // form on Oracle.
            SqlConnection destination_connection = null;
            SqlDataAdapter destination_sqlda;
            OracleConnection destination_connection2 = null;

            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                switch (DBPlatform)
                {
                    case "sql":
                        destination_connection = new SqlConnection(ConnectionString);
                        destination_connection.Open();

                        SqlCommand destination_command = new SqlCommand(strSQL, destination_connection);
                        destination_sqlda = new SqlDataAdapter(destination_command);

                        // The parameter is added after the adapter is built. The adapter uses this
                        // same command, so the parameter is in place when Fill runs.
                        destination_command.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                        destination_sqlda.Fill(my_dt);

                        destination_connection.Close();
                        break;

                    case "ora":
                        // The text is rewritten before the command is built, and the parameter
                        // name is rewritten below, so the two stay in step.
                        strSQL = strSQL.Replace("@", ":");

                        destination_connection2 = new OracleConnection(ConnectionString);
                        destination_connection2.Open();

                        OracleCommand destination_command2 = new OracleCommand(strSQL, destination_connection2);

                        // Writes the ":" name back onto the caller's object.
                        param.ParameterName = param.ParameterName.Replace("@", ":");

                        destination_command2.Parameters.Add(new OracleParameter(param.ParameterName, param.Value));

                        OracleDataAdapter oda = new OracleDataAdapter(destination_command2);
                        // Every row of the first result set is loaded into my_dt.
                        oda.Fill(my_dt);

                        destination_connection2.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                destination_connection2?.Close();
                throw ex;
            }

            // Returns the filled table, or an empty one if DBPlatform matched nothing.
            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (不含參數)
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        public static DataTable SelectTableSP(string storedProcedure)
        {
            // Loads every row of a stored procedure's first result set, using SqlClient whatever
            // DBPlatform holds.
            SqlConnection destination_connection = null;
            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // The command is built in the initializer and handed straight to the adapter; no
                // reference to it is kept.
                SqlDataAdapter destination_sqlda = new SqlDataAdapter(new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure
                });

                // If the procedure returns no result set, my_dt stays empty with no columns.
                destination_sqlda.Fill(my_dt);
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // The table is returned after the connection has been closed, so it can be used
            // without any open connection.
            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (含參數)
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static DataTable SelectTableSP(string storedProcedure, ArrayList param)
        {
            // This list form of SelectTableSP casts each element and passes it as a named
            // argument.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;

                // A bad element throws InvalidCastException, and the catch closes the connection.
                foreach (DataParameter data_param in param)
                {
                    destination_command.Parameters.Add(new SqlParameter(data_param.ParameterName, data_param.Value));
                }

                SqlDataAdapter destination_sqlda = new SqlDataAdapter(destination_command);
                // The whole first result set is loaded, with no paging.
                destination_sqlda.Fill(my_dt);
                destination_connection.Close();

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (含參數)
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static DataTable SelectTableSP(string storedProcedure, DataParameter[] param)
        {
            // This array form of SelectTableSP passes each element by name, so the array order
            // need not match the procedure's declaration.
            SqlConnection destination_connection = null;
            SqlCommand destination_command;
            int i;
            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                destination_command = new SqlCommand();
                destination_command.Connection = destination_connection;
                destination_command.CommandType = CommandType.StoredProcedure;
                destination_command.CommandText = storedProcedure;


                // A null array throws NullReferenceException here after the connection has opened;
                // the catch closes it.
                for (i = 0; i < param.Length; i++)
                {
                    destination_command.Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                }

                SqlDataAdapter sqlda = new SqlDataAdapter(destination_command);
                // The adapter runs the procedure on the connection opened above and leaves that
                // connection open for the Close that follows.
                sqlda.Fill(my_dt);
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            return my_dt;
        }

        /// <summary>
        /// 傳回資料集 (含參數)
        /// </summary>
        /// <param name="storedProcedure">預儲程序的名稱</param>
        /// <param name="param">預儲程序之使用者輸入參數</param>
        public static DataTable SelectTableSP(string storedProcedure, DataParameter param)
        {
            // This single-parameter form of SelectTableSP ignores the NText flag.
            SqlConnection destination_connection = null;
            DataTable my_dt = new DataTable();

            try
            {
                GetConnection();

                destination_connection = new SqlConnection(ConnectionString);
                destination_connection.Open();

                // The Parameters initializer adds the one argument to the new command before the
                // adapter receives it.
                SqlDataAdapter destination_sqlda = new SqlDataAdapter(new SqlCommand()
                {
                    Connection = destination_connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = storedProcedure,
                    Parameters = {
					new SqlParameter(param.ParameterName, param.Value)
			}
                });

                // All rows of the procedure's first result set go into my_dt.
                destination_sqlda.Fill(my_dt);
                destination_connection.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                destination_connection?.Close();
                throw ex;
            }

            // Returns the filled table.
            return my_dt;
        }

    }
}
