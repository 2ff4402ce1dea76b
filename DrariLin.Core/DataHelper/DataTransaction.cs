/*
 * Runs SQL statements, queries and paged queries on one open connection to SQL Server or Oracle,
 * depending on the platform string read from DataFactory. The constructor reads the connection
 * settings, opens the connection and builds a single command bound to it. Every later Execute,
 * Select or LoadPage call reuses that command and clears its parameters first. BeginTransaction
 * attaches a transaction to the shared command, so statements issued after it run inside the
 * transaction until Commit or Rollback, and each of those also closes and disposes the connection
 * and command. For Oracle, '@' markers in the SQL and in parameter names are rewritten to ':'; for
 * SQL Server, DataParameter.NText picks an explicitly typed NText parameter in the Execute
 * overloads.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace DrariLin.Core.DataHelper
{
    public class DataTransaction
    {
        /// <summary>
        /// Name of the single table that every LoadPage overload fills inside its DataSet, so the
        /// returned table carries this name.
        /// </summary>
        private const string TABLE_NAME = "onePage";
        /// <summary>
        /// cmd and conn hold either the SqlClient or the OracleClient type, matching db_platform,
        /// and each method casts them back through the same switch. They are assigned only in the
        /// constructor, so an instance stays tied to the platform read at construction.
        /// </summary>
        private readonly object cmd;
        private readonly object conn;
        /// <summary>
        /// Holds the adapter of the most recent Select or LoadPage call and is replaced on every
        /// such call.
        /// </summary>
        private object da;
        /// <summary>
        /// Only "sql" and "ora" are handled; any other value leaves conn and cmd null, and every
        /// switch below then falls through without doing anything.
        /// </summary>
        private string db_platform;
        private string strConn;
        /// <summary>
        /// Set only by BeginTransaction. Commit and Rollback cast and call it, so they require
        /// BeginTransaction to have run on this instance; otherwise trans is null and the call
        /// throws NullReferenceException.
        /// </summary>
        private object trans;

        /// <summary>
        /// Opens the connection at once, so each instance holds a live connection until Commit,
        /// Rollback, CloseConnection or Dispose ends it.
        /// </summary>
        public DataTransaction()
        {
            // Must run before the switch, because it fills the db_platform and strConn values the
            // switch and the connection depend on.
            GetConnection();

            switch (db_platform)
            {
                case "sql":
                    conn = new SqlConnection(strConn);
                    ((SqlConnection)conn).Open();
                    // One command is made per instance and shared by every Execute, Select and
                    // LoadPage call, which is how those calls pick up the transaction set later.
                    cmd = new SqlCommand();
                    ((SqlCommand)cmd).Connection = (SqlConnection)conn;
                    break;

                case "ora":
                    conn = new OracleConnection(strConn);
                    ((OracleConnection)conn).Open();
                    cmd = new OracleCommand();
                    ((OracleCommand)cmd).Connection = (OracleConnection)conn;
                    break;
            }
        }

        /// <summary> 開啟交易 </summary>
        public void BeginTransaction()
        {
            switch (db_platform)
            {
                case "sql":
                    // Putting the transaction on the shared command makes every later call on this
                    // instance run inside it. Calls made before this point run without a
                    // transaction.
                    trans = ((SqlConnection)conn).BeginTransaction();
                    ((SqlCommand)cmd).Transaction = (SqlTransaction)trans;
                    break;

                case "ora":
                    trans = ((OracleConnection)conn).BeginTransaction();
                    ((OracleCommand)cmd).Transaction = (OracleTransaction)trans;
                    break;
            }
        }

        /// <summary> DataBase關閉連線 </summary>
        public void CloseConnection()
        {
            // Closes without disposing; Commit and Rollback call this and then Dispose.
            switch (db_platform)
            {
                case "sql":
                    ((SqlConnection)conn).Close();
                    break;

                case "ora":
                    ((OracleConnection)conn).Close();
                    break;
            }
        }

        /// <summary>執行Commit交易過程，包含關閉交易及DataBase關閉連線</summary>
        public void Commit()
        {
            switch (db_platform)
            {
                case "sql":
                    ((SqlTransaction)trans).Commit();
                    break;

                case "ora":
                    ((OracleTransaction)trans).Commit();
                    break;
            }

            // After the commit the connection is closed and disposed, so this instance cannot be
            // used for further statements.
            CloseConnection();
            Dispose();
        }

        /// <summary>執行交易中的資料庫 Connection 及 Command 的資源解除</summary>
        public void Dispose()
        {
            // Releases the command and connection only; the transaction object in trans and the
            // last adapter in da are not disposed here.
            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Dispose();
                    ((SqlConnection)conn).Dispose();
                    break;

                case "ora":
                    ((OracleCommand)cmd).Dispose();
                    ((OracleConnection)conn).Dispose();
                    break;
            }
        }

        /// <summary>執行SQL指令(不包含Select)</summary>
        /// <param name="strSQL">SQL字串</param>
        /// <returns>受影響筆數</returns>
        public Int32 Execute(string strSQL)
        {
            // Stays 0 when db_platform matches neither case.
            Int32 intRows = 0;

            switch (db_platform)
            {
                // Clearing first keeps parameters from an earlier call on the shared command from
                // being sent with this statement.
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    // ExecuteNonQuery returns the number of affected rows for INSERT, UPDATE and
                    // DELETE, and -1 for other kinds of statements.
                    intRows = ((SqlCommand)cmd).ExecuteNonQuery();
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL;
                    intRows = ((OracleCommand)cmd).ExecuteNonQuery();
                    break;
            }

            return intRows;
        }

        /// <summary>執行SQL指令(不包含Select)</summary>
        /// <param name="strSQL">SQL字串</param>
        /// <param name="param">參數</param>
        /// <returns>受影響筆數</returns>
        public Int32 Execute(string strSQL, DataParameter param)
        {
            Int32 intRows = 0;

            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;

                    // NText parameters are built by hand with an explicit type and a size taken
                    // from DataFactory.LengNText, and the value is sent in its string form. Value
                    // must be non-null in this case, since ToString is called on it. Without the
                    // flag, SqlParameter infers the type from the runtime type of Value.
                    if (param.NText)
                    {
                        SqlParameter sqlParameter = new SqlParameter();
                        sqlParameter.ParameterName = param.ParameterName;
                        sqlParameter.SqlDbType = SqlDbType.NText;
                        sqlParameter.Size = DataFactory.LengNText;
                        sqlParameter.Value = param.Value.ToString();
                        ((SqlCommand)cmd).Parameters.Add(sqlParameter);
                    }
                    else
                        ((SqlCommand)cmd).Parameters.Add(new SqlParameter(param.ParameterName, param.Value));

                    intRows = ((SqlCommand)cmd).ExecuteNonQuery();
                    break;

                // The NText flag is ignored for Oracle. As in the select and paging methods, "@"
                // becomes ":" in the SQL and in the caller's parameter name.
                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    param.ParameterName = param.ParameterName.Replace("@", ":");
                    ((OracleCommand)cmd).Parameters.Add(new OracleParameter(param.ParameterName, param.Value));
                    intRows = ((OracleCommand)cmd).ExecuteNonQuery();
                    break;
            }

            return intRows;
        }

        /// <summary>執行SQL指令(不包含Select)</summary>
        /// <param name="strSQL">SQL字串</param>
        /// <param name="param">參數 陣列</param>
        /// <returns>受影響筆數</returns>
        public Int32 Execute(string strSQL, DataParameter[] param)
        {
            Int32 intRows = 0;

            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;

                    // Each entry is handled as in the single-parameter overload: a non-NText entry
                    // goes through the inferring constructor and the loop moves on, while an NText
                    // entry gets the explicit type and size. An empty array binds nothing.
                    for (Int32 i = 0; i < param.Length; i++)
                    {
                        if (!param[i].NText)
                        {
                            ((SqlCommand)cmd).Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                            continue;
                        }

                        SqlParameter sqlParameter = new SqlParameter();
                        sqlParameter.ParameterName = param[i].ParameterName;
                        sqlParameter.SqlDbType = SqlDbType.NText;
                        sqlParameter.Size = DataFactory.LengNText;
                        sqlParameter.Value = param[i].Value.ToString();
                        ((SqlCommand)cmd).Parameters.Add(sqlParameter);
                    }

                    intRows = ((SqlCommand)cmd).ExecuteNonQuery();
                    break;

                // Every '@' in the SQL text is replaced, so "@UserName" becomes ":UserName" and
                // matches the renamed parameter. The NText flag is not read for Oracle.
                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");

                    for (Int32 i = 0; i < param.Length; i++)
                    {
                        // Renames the caller's array elements in place, so after the call each
                        // name holds ':' instead of '@'. A second call with the same array finds
                        // no '@' and leaves the names unchanged.
                        param[i].ParameterName = param[i].ParameterName.Replace("@", ":");
                        ((OracleCommand)cmd).Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                    }

                    intRows = ((OracleCommand)cmd).ExecuteNonQuery();
                    break;
            }

            return intRows;
        }

        /// <summary>執行SQL指令(不包含Select)</summary>
        /// <param name="strSQL">SQL字串</param>
        /// <param name="param">參數 ArrayList</param>
        /// <returns>受影響筆數</returns>
        public Int32 Execute(string strSQL, ArrayList param)
        {
            Int32 intRows = 0;

            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;

                    // foreach casts each element to DataParameter, so an element of any other type
                    // throws InvalidCastException.
                    foreach (DataParameter dataParameter in param)
                    {
                        if (!dataParameter.NText)
                        {
                            ((SqlCommand)cmd).Parameters.Add(new SqlParameter(dataParameter.ParameterName, dataParameter.Value));
                            continue;
                        }

                        SqlParameter sqlParameter = new SqlParameter();
                        sqlParameter.ParameterName = dataParameter.ParameterName;
                        sqlParameter.SqlDbType = SqlDbType.NText;
                        sqlParameter.Size = DataFactory.LengNText;
                        sqlParameter.Value = dataParameter.Value.ToString();
                        ((SqlCommand)cmd).Parameters.Add(sqlParameter);
                    }

                    intRows = ((SqlCommand)cmd).ExecuteNonQuery();
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");

                    // Renames the DataParameter objects held in the list, as the array overload
                    // does.
                    foreach (DataParameter dataParameter in param)
                    {
                        dataParameter.ParameterName = dataParameter.ParameterName.Replace("@", ":");
                        ((OracleCommand)cmd).Parameters.Add(new OracleParameter(dataParameter.ParameterName, dataParameter.Value));
                    }

                    intRows = ((OracleCommand)cmd).ExecuteNonQuery();
                    break;
            }

            return intRows;
        }

        /// <summary>取得資料庫連線資訊</summary>
        public void GetConnection()
        {
            // Asks DataFactory to load its settings, then copies the connection string and
            // platform. Calling this after construction changes only these two fields, not the
            // already opened conn and cmd.
            DataFactory.GetConnection();
            strConn = DataFactory.ConnectionString;
            db_platform = DataFactory.DBPlatform;
        }

        /// <summary>載入分頁資訊。 <para>Interface 回傳:SELECT 字串,自訂查詢參數名稱,自訂查詢參數值</para> 語法範例 @UserName
        /// </summary>
        /// <param name="strSQL">SELECT SQL字串</param>
        /// <param name="startRecord">起始頁數</param>
        /// <param name="page_size">欲顯示筆數</param>
        /// <param name="param">參數</param>
        /// <returns>DataTable</returns>
        public DataTable LoadPage(string strSQL, Int32 startRecord, Int32 page_size, DataParameter param)
        {
            // The Fill overload used below writes into a table named TABLE_NAME inside this
            // DataSet.
            DataSet dataSet = new DataSet();

            switch (db_platform)
            {
                // The NText flag is not read in LoadPage; the parameter type is inferred from
                // Value.
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    ((SqlCommand)cmd).Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                    // Paging is done by the adapter. Fill skips startRecord rows and keeps at most
                    // page_size rows, with startRecord counted as a zero-based row offset, not a
                    // page number. For example, startRecord 20 with page_size 10 returns the 21st
                    // to 30th rows.
                    da = new SqlDataAdapter();
                    ((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
                    ((SqlDataAdapter)da).Fill(dataSet, startRecord, page_size, TABLE_NAME);
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    param.ParameterName = param.ParameterName.Replace("@", ":");
                    ((OracleCommand)cmd).Parameters.Add(new OracleParameter(param.ParameterName, param.Value));
                    da = new OracleDataAdapter();
                    ((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
                    ((OracleDataAdapter)da).Fill(dataSet, startRecord, page_size, TABLE_NAME);
                    break;
            }

            // Returns the table Fill created under TABLE_NAME. When db_platform matches neither
            // case, the DataSet has no tables and this index throws.
            return dataSet.Tables[0];
        }

        /// <summary> 載入分頁資訊。 <para>Interface 回傳:SELECT 字串,自訂查詢參數名稱,自訂查詢參數值 </para></summary>
        /// <param name="strSQL">SELECT SQL字串</param>
        /// <param name="startRecord">起始頁數</param>
        /// <param name="page_size">欲顯示筆數</param>
        /// <param name="param">參數 陣列</param>
        /// <returns>DataTable</returns>
        public DataTable LoadPage(string strSQL, Int32 startRecord, Int32 page_size, DataParameter[] param)
        {
            DataSet dataSet = new DataSet();

            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    // Same binding as the single-parameter overload, with every array entry added;
                    // NText is not read here.
                    for (Int32 i = 0; i < param.Length; i++)
                        ((SqlCommand)cmd).Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                    da = new SqlDataAdapter();
                    ((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
                    ((SqlDataAdapter)da).Fill(dataSet, startRecord, page_size, TABLE_NAME);
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    for (Int32 i = 0; i < param.Length; i++)
                    {
                        // Renames the caller's array elements in place, as in the Execute
                        // overloads.
                        param[i].ParameterName = param[i].ParameterName.Replace("@", ":");
                        ((OracleCommand)cmd).Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                    }
                    da = new OracleDataAdapter();
                    ((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
                    ((OracleDataAdapter)da).Fill(dataSet, startRecord, page_size, TABLE_NAME);
                    break;
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// 載入分頁資訊
        /// <para>Interface 回傳:SELECT 字串,自訂查詢參數名稱,自訂查詢參數值</para>
        /// </summary>
        /// <param name="strSQL">SELECT SQL字串</param>
        /// <param name="startRecord">起始頁數</param>
        /// <param name="page_size">欲顯示筆數</param>
        /// <returns>DataTable</returns>
        public DataTable LoadPage(string strSQL, Int32 startRecord, Int32 page_size)
        {
            DataSet dataSet = new DataSet();

            switch (db_platform)
            {
                // The SQL is run as given. It should carry no placeholders, since no parameters
                // are bound.
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    da = new SqlDataAdapter();
                    ((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
                    ((SqlDataAdapter)da).Fill(dataSet, startRecord, page_size, TABLE_NAME);
                    break;

                // Any '@' in the text still becomes ':' here, even though no parameters are bound.
                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    da = new OracleDataAdapter();
                    ((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
                    ((OracleDataAdapter)da).Fill(dataSet, startRecord, page_size, TABLE_NAME);
                    break;
            }

            // Returns the TABLE_NAME table. As in the other overloads, an unmatched platform
            // leaves the DataSet empty and this index throws.
            return dataSet.Tables[0];
        }

        public void Rollback()
        {
            switch (db_platform)
            {
                case "sql":
                    ((SqlTransaction)trans).Rollback();
                    break;

                case "ora":
                    ((OracleTransaction)trans).Rollback();
                    break;
            }

            // Mirrors Commit: it undoes the work done since BeginTransaction, then closes and
            // disposes the connection and command. It therefore also needs a prior
            // BeginTransaction, and the instance is unusable afterwards.
            CloseConnection();
            Dispose();
        }

        /// <summary>查詢 SQL 語法</summary>
        /// <param name="strSQL">SELECT SQL字串</param>
        /// <param name="param">參數</param>
        /// <returns>DataTable</returns>
        public DataTable Select(string strSQL, DataParameter param)
        {
            // Fill creates columns from the query result and adds its rows to this new table. An
            // unmatched platform returns the table empty.
            DataTable dataTable = new DataTable();

            switch (db_platform)
            {
                // As in LoadPage, NText is not read in Select; the parameter type is inferred from
                // Value.
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    ((SqlCommand)cmd).Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                    // A new adapter wraps the shared command on each call, so the query runs
                    // inside the transaction if BeginTransaction was called.
                    da = new SqlDataAdapter();
                    ((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
                    ((SqlDataAdapter)da).Fill(dataTable);
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    // The caller's parameter object is renamed in place, so it keeps the ':' form
                    // after this call.
                    param.ParameterName = param.ParameterName.Replace("@", ":");
                    ((OracleCommand)cmd).Parameters.Add(new OracleParameter(param.ParameterName, param.Value));
                    da = new OracleDataAdapter();
                    ((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
                    ((OracleDataAdapter)da).Fill(dataTable);
                    break;
            }

            return dataTable;
        }

        /// <summary>查詢 SQL 語法</summary>
        /// <param name="strSQL">SELECT SQL字串</param>
        /// <returns>DataTable</returns>
        public DataTable Select(string strSQL)
        {
            // With no parameters bound, the SQL must carry no placeholders. The shared command's
            // parameters are still cleared so earlier ones are not sent.
            DataTable dataTable = new DataTable();

            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    da = new SqlDataAdapter();
                    ((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
                    ((SqlDataAdapter)da).Fill(dataTable);
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    da = new OracleDataAdapter();
                    ((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
                    ((OracleDataAdapter)da).Fill(dataTable);
                    break;
            }

            return dataTable;
        }

        /// <summary>查詢 SQL 語法</summary>
        /// <param name="strSQL">SELECT SQL字串</param>
        /// <param name="param">參數 陣列</param>
        /// <returns>DataTable</returns>
        public DataTable Select(string strSQL, DataParameter[] param)
        {
            DataTable dataTable = new DataTable();

            switch (db_platform)
            {
                case "sql":
                    ((SqlCommand)cmd).Parameters.Clear();
                    ((SqlCommand)cmd).CommandType = CommandType.Text;
                    ((SqlCommand)cmd).CommandText = strSQL;
                    // Every entry is bound with its type inferred from Value, and an empty array
                    // binds nothing.
                    for (Int32 i = 0; i < param.Length; i++)
                        ((SqlCommand)cmd).Parameters.Add(new SqlParameter(param[i].ParameterName, param[i].Value));
                    da = new SqlDataAdapter();
                    ((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
                    ((SqlDataAdapter)da).Fill(dataTable);
                    break;

                case "ora":
                    ((OracleCommand)cmd).Parameters.Clear();
                    ((OracleCommand)cmd).CommandType = CommandType.Text;
                    ((OracleCommand)cmd).CommandText = strSQL.Replace("@", ":");
                    for (Int32 i = 0; i < param.Length; i++)
                    {
                        // Renames each caller's element in place before binding, so the names
                        // match the ':' markers in the rewritten SQL.
                        param[i].ParameterName = param[i].ParameterName.Replace("@", ":");
                        ((OracleCommand)cmd).Parameters.Add(new OracleParameter(param[i].ParameterName, param[i].Value));
                    }
                    da = new OracleDataAdapter();
                    ((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
                    ((OracleDataAdapter)da).Fill(dataTable);
                    break;
            }

            return dataTable;
        }
    }
}
