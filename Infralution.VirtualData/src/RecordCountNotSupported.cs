using System;

namespace Infralution.VirtualData
{
    /// <summary>
    /// Thrown when the provider gives no record count for the query of a VirtualRecordset
    /// </summary>
    public class RecordCountNotSupported : Exception
    {
        /// <summary>
        /// Create a new exception for the query given
        /// </summary>
        /// <param name="query">the query whose recordset has no record count</param>
        public RecordCountNotSupported(string query)
            : base(string.Format("The provider does not support a record count for the query: {0}", query))
        {
        }
    }
}
