#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using ADODB;

#endregion

namespace Infralution.VirtualData
{
    /// <summary>
    /// A VirtualConnection holds the ADO connection to a database and caches the
    /// recordsets of the queries that VirtualRecordsets issue on it
    /// </summary>
    public class VirtualConnection : Component
    {
        #region private fields

        private string _connectionString;
        private Connection _connection;

        // the recordsets opened on this connection keyed by their query
        private Dictionary<string, Recordset> _recordsets = new Dictionary<string, Recordset>();

        // the virtual recordsets that use this connection
        private List<VirtualRecordset> _virtualRecordsets = new List<VirtualRecordset>();

        #endregion

        #region properties

        /// <summary>
        /// The ADO connection string used to connect to the database.  Changing it 
        /// closes the current connection and refreshes the attached recordsets
        /// </summary>
        [DefaultValue(null)]
        [Description("The ADO connection string used to connect to the database")]
        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (_connectionString != value)
                {
                    _connectionString = value;
                    if (_connection != null)
                    {
                        _connection.Close();
                        _connection = null;
                    }
                    _recordsets.Clear();
                    foreach (VirtualRecordset recordset in _virtualRecordsets)
                    {
                        if (recordset.SelectClause != null)
                            recordset.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// The ADO connection to the database - opened on first use
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Connection Connection
        {
            get
            {
                if (_connection == null)
                {
                    Connection connection = new Connection();
                    connection.Open(_connectionString);
                    _connection = connection;
                }
                return _connection;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets the recordset for the given query - the query is executed on first use
        /// and the recordset is cached until it is removed
        /// </summary>
        /// <param name="query">SQL query to execute</param>
        /// <returns>a client side static recordset</returns>
        public Recordset GetRecordset(string query)
        {
            Recordset rs;
            if (!_recordsets.TryGetValue(query, out rs))
            {
                rs = new Recordset();
                rs.CursorLocation = CursorLocationEnum.adUseClient;
                try
                {
                    rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)CommandTypeEnum.adCmdText);
                }
                catch (Exception ex)
                {
                    throw new InvalidQuery(query, ex.Message, ex);
                }
                _recordsets[query] = rs;
            }
            return rs;
        }

        /// <summary>
        /// Removes the cached recordsets whose query begins with the query given (so the
        /// query without its ORDER BY clause removes each sorted version of it)
        /// </summary>
        /// <param name="query">SQL query to remove</param>
        public void RemoveCachedRecordset(string query)
        {
            List<string> queries = new List<string>(_recordsets.Keys);
            foreach (string cachedQuery in queries)
            {
                if (cachedQuery.StartsWith(query))
                    _recordsets.Remove(cachedQuery);
            }
        }

        /// <summary>
        /// Records a virtual recordset that uses this connection
        /// </summary>
        /// <param name="recordset">the recordset to attach</param>
        public void Attach(VirtualRecordset recordset)
        {
            if (!_virtualRecordsets.Contains(recordset))
                _virtualRecordsets.Add(recordset);
        }

        #endregion
    }
}
