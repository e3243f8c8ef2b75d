using System;

namespace Infralution.VirtualData
{
    /// <summary>
    /// Thrown when the query for a VirtualRecordset can't be built or the database rejects it
    /// </summary>
    public class InvalidQuery : Exception
    {
        /// <summary>
        /// Create a new exception for the query given
        /// </summary>
        /// <param name="query">the query that failed</param>
        /// <param name="message">why it failed</param>
        /// <param name="innerException">the error that the provider raised, if any</param>
        public InvalidQuery(string query, string message, Exception innerException)
            : base(string.Format("{0}\nQuery: {1}", message, query), innerException)
        {
        }
    }
}
