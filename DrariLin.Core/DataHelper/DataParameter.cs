namespace DrariLin.Core.DataHelper
{
    /// <summary>
    /// <para>資料庫中 SQL 語法的參數</para>
    /// </summary>
    public class DataParameter
    {
        #region DataParameter Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DataParameter()
        {
        }

        /// <summary>
        /// 設定資料庫中 SQL 語法的參數
        /// </summary>
        /// <param name="parameterName">參數名稱</param>
        /// <param name="val">參數值</param>
        public DataParameter(string parameterName, object val)
        {
            // The name is kept exactly as given, so the provider decides whether an "@" or ":"
            // prefix is needed; the select and paging methods rewrite it in place for Oracle.
            this.ParameterName = parameterName;
            // Stored as the caller's object; the NText path later calls ToString on it, so a null
            // value fails there.
            this.Value = val;
        }

        #endregion DataParameter Constructors

        #region DataParameter Properties

        /// <summary>
        /// 是否為 SqlDbType.NText 格式，NText 使用較大型的類型。預設為 NText = false 。
        /// </summary>
        public bool NText { get; set; }
        /// <summary>
        /// ParameterName
        /// </summary>
        public string ParameterName { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public object Value { get; set; }

        #endregion DataParameter Properties
    }
}
