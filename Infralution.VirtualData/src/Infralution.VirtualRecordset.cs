#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using ADODB;
using System.Reflection;

#endregion

namespace Infralution.VirtualData
{
    /// <summary>
    /// A VirtualRecordset encapsulates the result set returned by execution of
    /// a query on the database 
    /// </summary>
    /// <remarks>
    /// <para>
    /// The VirtualRecordset deals in VirtualRecord's rather than ADODB.Records.  
    /// </para>
    /// </remarks>
    public class VirtualRecordset : Component, IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        #region private fields

        // type of the record objects
        private Type _recordType;

        // parameterless constructor for the record type
        private ConstructorInfo _recordConstructor;

        // connection used to create the underlying ADO recordset
        private VirtualConnection _virtualConnection;

        // direction of sorting
        private ListSortDirection       _sortDirection;

        private string                  _tableName;
        private string                  _primaryKey;
        private string _selectClause;
        private string _whereClause;
        private string _groupByClause;
        private string _havingClause;
        private string[]                _fieldOrder;
        private string                  _sortField;
        private PropertyDescriptorCollection _recordBindingProperties;

        private int                     _suspendChangeNotificationCount;

        private int                     _count = -1;
        private int                     _version;
        private int                     _lastIndex = -1;

        private string                  _queryString;
        private VirtualRecord _lastRecord;

        private ListChangedEventHandler _listChanged;

        #endregion

        #region public events

        /// <summary>
        /// Raised when the list is changed (items added, removed or changed)
        /// </summary>
        [Description(
             "Raised when the list is changed (items added, removed or changed).")]
        public event ListChangedEventHandler ListChanged
        {
            add 
            {
                _listChanged += value; 
            }
            remove
            {
                _listChanged -= value; 
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Create a new virtual recordset
        /// </summary>
        public VirtualRecordset() 
        {
            VirtualRecordType = typeof(VirtualRecord);
        }

        /// <summary>
        /// Create a new virtual recordset from the connection specified
        /// </summary>
        /// <param name="virtualConnection">VirtualConnection to use</param>
        public VirtualRecordset(Type virtualRecordType, VirtualConnection virtualConnection, 
            string tableName, string primaryKey, string selectClause)
        {
            VirtualRecordType = virtualRecordType;
            VirtualConnection = virtualConnection;
            PrimaryKey = primaryKey;
            TableName = tableName;
            SelectClause = selectClause;

        }

        /// <summary>
        /// Create a new virtual recordset from the connection specified
        /// </summary>
        /// <param name="virtualConnection">VirtualConnection to use</param>
        public VirtualRecordset(VirtualConnection virtualConnection, string tableName, string primaryKey, string selectClause)
        {
            VirtualRecordType = typeof(VirtualRecord);
            VirtualConnection = virtualConnection;
            PrimaryKey = primaryKey;
            TableName = tableName;
            SelectClause = selectClause;
        }

        #endregion

        #region properties

        /// <summary>
        /// The connection to the database to retrieve the data from.
        /// </summary>
        public VirtualConnection VirtualConnection
        {
            get { return _virtualConnection; }
            set 
            { 
                _virtualConnection = value;
                if (_virtualConnection != null)
                    _virtualConnection.Attach(this);
            }
        }

        /// <summary>
        /// The type to use when creating VirtualRecords.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Type VirtualRecordType
        {
            get { return _recordType; }
            set 
            {
                if (!typeof(VirtualRecord).IsAssignableFrom(value))
                    throw new ArgumentException("VirtualRecordType must be derived from VirtualRecord");
                _recordConstructor = value.GetConstructor(Type.EmptyTypes);
                if (_recordConstructor == null)
                    throw new ArgumentException("VirtualRecordType must have a parameterless constructor");
                _recordType = value; 
            }
        }

        /// <summary>
        /// Suspend change notification for the virtual recordset (allows the 
        /// recordset to be manipulated silently)
        /// </summary>
        public void SuspendChangeNotification()
        {
            _suspendChangeNotificationCount++;
        }

        /// <summary>
        /// Resume change notification for the virtual recordset.  The notifyNow
        /// argument can be used to send a notification of the reset event if 
        /// notification was suspended
        /// </summary>
        /// <param name="notifyNow">if true a list reset event will be 
        /// sent if the recordset was previously suspended</param>
        public void ResumeChangeNotification(bool notifyNow)
        {
            if (_suspendChangeNotificationCount > 0)
            {
                _suspendChangeNotificationCount--;
                if (notifyNow)
                {
                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }

        /// <summary>
        /// Resume change notification for the virtual recordset.  This will send
        /// a notification of the reset event if notification was suspended
        /// </summary>
        public void ResumeChangeNotification()
        {
            ResumeChangeNotification(true);
        }

        #endregion

        #region public methods

        /// <summary>
        /// The name of the primary table for this recordset
        /// </summary>
        [Description("The name of the primary table for this recordset")]
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        /// <summary>
        /// The select clause for this recordset
        /// </summary>
        [Description("The select clause for this recordset")]
        public string SelectClause
        {
            get { return _selectClause; }
            set
            {
                if (_selectClause != value)
                {
                    _selectClause = value;
                    _recordBindingProperties = null;
                    _version = 0;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }

        /// <summary>
        /// The where clause for this recordset (not including the WHERE keyword)
        /// </summary>
        [DefaultValue(null)]
        [Description("The where clause for this recordset (not including the WHERE keyword)")]
        public string WhereClause
        {
            get { return _whereClause; }
            set 
            { 
                if (value != null && value.Trim().Length == 0)
                    value = null;

                if (_whereClause != value)
                {
                    _version = 0;
                    _whereClause = value;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }

        /// <summary>
        /// The GROUP BY clause for this recordset (not including the GROUP BY keyword)
        /// </summary>
        [DefaultValue(null)]
        [Description("The GROUP BY clause for this recordset (not including the GROUP BY keyword)")]
        public string GroupByClause
        {
            get { return _groupByClause; }
            set 
            { 
                if (value != null && value.Trim().Length == 0)
                    value = null;

                if (_groupByClause != value)
                {
                    _version = 0;
                    _groupByClause = value;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }

        /// <summary>
        /// The HAVING clause for this recordset (not including the HAVING keyword)
        /// </summary>
        [DefaultValue(null)]
        [Description("The HAVING clause for this recordset (not including the HAVING keyword)")]
        public string HavingClause
        {
            get { return _havingClause; }
            set 
            { 
                if (value != null && value.Trim().Length == 0)
                    value = null;

                if (_havingClause != value)
                {
                    _version = 0;
                    _havingClause = value;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }


        /// <summary>
        /// The primary sort field for the recordset
        /// </summary>
        [DefaultValue(null)]
        [Description("The primary sort field for the recordset")]
        public string SortField
        {
            get { return _sortField; }
            set 
            {
                if (value != null && value.Trim().Length == 0)
                    value = null;

                if (_sortField != value)
                {
                    _sortField = value;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }


        /// <summary>
        /// The sort direction for the recordset
        /// </summary>
        [DefaultValue(ListSortDirection.Ascending)]
        [Description("The sort direction for the recordset")]
        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set 
            {
                if (_sortDirection != value)
                {
                    _sortDirection = value;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
            }
        }


        /// <summary>
        /// This list of fields to display for this recordset - if null all 
        /// fields are displayed
        /// </summary>
        [Description("This list of fields to display for this recordset - if null all fields are displayed")]
        [DefaultValue(null)]
        public string[] FieldOrder
        {
            get { return _fieldOrder; }
            set 
            {
                if (value != _fieldOrder)
                {
                    _fieldOrder = value;
                    _recordBindingProperties = null;
                }
            }
        }

        /// <summary>
        /// The recordset field that is the primary key
        /// </summary>
        [Description("The recordset field that is the primary key")]
        public string PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }

        /// <summary>
        /// Gets the record at the index specified
        /// </summary>
        /// <param name="index">index of the record</param>
        public virtual VirtualRecord this[int index]
        {
            get { return GetVirtualRecord(index); }
        }

        /// <summary>
        /// Finds the index corresponding to the primary key specified
        /// </summary>
        /// <param name="primaryKeyValue"></param>
        public virtual int FindUsingPrimaryKey(object primaryKeyValue)
        {
            if (primaryKeyValue == null)
                throw new ArgumentNullException("primaryKeyValue");
            if (_primaryKey == null)
                throw new InvalidOperationException("No PrimaryKey has been set for this Recordset");

            String criteria = string.Format("{0} = {1}", _primaryKey, 
                GetPrimaryKeyString(primaryKeyValue));

            Recordset rs = GetRecordset(); 
            if (rs.RecordCount != 0)
            {
                rs.MoveFirst();
                rs.Find(criteria, 0, SearchDirectionEnum.adSearchForward, Missing.Value);
            }

            if (!rs.EOF)
                return (int) rs.AbsolutePosition - 1;
            else
                return -1;
        }

        /// <summary>
        /// Deletes the record with the given primary key value from the
        /// database.  If Refresh is true the recordset is refreshed to 
        /// requery the database.
        /// </summary>
        /// <param name="primaryKeyValue">primary key value to use for
        /// which record in the database to delete</param>
        public virtual void DeleteUsingPrimaryKey(object primaryKeyValue, bool refresh)
        {
            if (_tableName == null)
                throw new InvalidOperationException("No TableName has been set for this Recordset");
            if (_primaryKey == null)
                throw new InvalidOperationException("No PrimaryKey has been set for this Recordset");

            if (_virtualConnection == null)
                throw new InvalidOperationException("No VirtualConnection has been set for this Recordset");

            Connection conn = _virtualConnection.Connection;
            string sqlString = string.Format("DELETE FROM {0} WHERE {1} = {2}", _tableName, _primaryKey, 
                                             GetPrimaryKeyString(primaryKeyValue));
            Object recordsAffected;
            int options = (int)CommandTypeEnum.adCmdText | (int)ExecuteOptionEnum.adExecuteNoRecords;

            conn.Execute(sqlString, out recordsAffected, options);

            if (refresh)
                Refresh();
        }


        /// <summary>
        /// Refreshes the recordset by issuing the query again
        /// </summary>
        /// <remarks>
        /// </remarks>
        public virtual void Refresh(bool notifyClients)
        {
            if (_virtualConnection == null)
                throw new InvalidOperationException("No VirtualConnection has been set for this Recordset");


            _virtualConnection.RemoveCachedRecordset(GetQueryString(false));
            _version = 0;
            if (notifyClients)
            {
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
            }
        }


        /// <summary>
        /// Refreshes the recordset by issuing the query again
        /// </summary>
        /// <remarks>
        /// </remarks>
        public virtual void Refresh()
        {
            Refresh(true);
        }


        /// <summary>
        /// AddNew a record - you can then set the field values in this record and
        /// then update it to create a new record 
        /// </summary>
        public virtual VirtualRecord AddNew()
        {
            VirtualRecord vr = _recordConstructor.Invoke(null) as VirtualRecord;
            vr.InitializeNew(this);
            return vr;
        }

        /// <summary>
        /// Returns the displayed name for this control.
        /// </summary>
        /// <returns>string - displat name</returns>
        public override string ToString()
        {
            return TableName;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Clear the cached values of this virtual recordset
        /// </summary>
        protected void ResetCachedValues()
        {
            _queryString = null;
            _lastIndex = -1;
            _lastRecord = null;
        }

        /// <summary>
        /// The query string for this recordset
        /// </summary>
        protected string QueryString
        {
            get
            {
                if (_queryString == null)
                    _queryString = GetQueryString(true);
                return _queryString;
            }
        }

        /// <summary>
        /// The properties for this record - russed when binding VirtualRecordset
        /// to another component (IBindingList)
        /// </summary>
        protected virtual PropertyDescriptorCollection RecordBindingProperties
        {
            get
            {
                if (_recordBindingProperties == null)
                {
                    PropertyDescriptorCollection bindingProperties;

                    // get a boiler plte binding property collection based on the 
                    // ADODB fields
                    PropertyDescriptorCollection recordsetProperties = new PropertyDescriptorCollection(null);
                    Recordset rs = GetRecordset();
                    Fields fields = rs.Fields;
                    foreach(Field recordsetField in fields)
                    {
                        recordsetProperties.Add(
                            new VirtualRecordPropertyDescriptor(recordsetField.Name));
                    }

                    if (_recordType == typeof(VirtualRecord))
                    {
                        bindingProperties = recordsetProperties;
                    }
                    else
                    {
                        // create a binding list based on properties of the 
                        // VirtualRecord - these can be a subset of the
                        // recordset fields, values in the recordset fields
                        // which aren't specified will not be accessible - 
                        // however, we include all "browsable" properties in
                        // the record type definition so that they
                        // do appear in the binding properties if they are not
                        // selected explicitly
                        bindingProperties = new PropertyDescriptorCollection(null);
                        PropertyDescriptorCollection virtualRecordProperties = TypeDescriptor.GetProperties(_recordType);
                        foreach(PropertyDescriptor property in recordsetProperties)
                        {
                            PropertyDescriptor recordProperty = virtualRecordProperties[property.Name];
                            if (recordProperty == null)
                                bindingProperties.Add(property);
                            else if (recordProperty.IsBrowsable)
                                bindingProperties.Add(recordProperty);
                        }
                        foreach(PropertyDescriptor property in virtualRecordProperties)
                        {
                            if (bindingProperties[property.Name] == null && property.IsBrowsable)
                                bindingProperties.Add(property);
                        }
                    }

                    if (_fieldOrder == null)
                    {
                        // show all fields and ordered by the order they appear in the
                        // record type
                        _recordBindingProperties = bindingProperties;
                    }
                    else
                    {
                        // show just the requested fields in the requested order
                        _recordBindingProperties = new PropertyDescriptorCollection(null);
                        foreach (String fieldName in _fieldOrder)
                        {
                            PropertyDescriptor pd = bindingProperties[fieldName];
                            if (pd != null)
                                _recordBindingProperties.Add(pd);
                        }
                    }
                }
                return _recordBindingProperties;
            }
        }
        
        /// <summary>
        /// The current version of the recordset - this is updated each time the 
        /// recordset is refreshed from the database
        /// </summary>
        internal int Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Gets an ADO recordset that can be used to query the data in the database
        /// </summary>
        /// <returns>Recordset - new read only ADO recordset</returns>
        protected internal Recordset GetRecordset()
        {
            if (_virtualConnection == null)
                throw new InvalidOperationException("No VirtualConnection has been set for this Recordset");

            Recordset rs = _virtualConnection.GetRecordset(QueryString);
                
            // compute the hash code of the recordset - we can use this to determine if the
            // recordset has been re-executed
            int currentVersion = rs.GetHashCode();
            if (_version != currentVersion)
            {
                _version = currentVersion;
                int recordCount = rs.RecordCount;

                // if the provider doesn't supoprt record count, then throw an exception
                if (recordCount < 0)
                    throw new RecordCountNotSupported(QueryString);

                if (_count != recordCount && _count != -1)
                {
                    _count = recordCount;
                    OnListChanged(
                        new ListChangedEventArgs(ListChangedType.Reset, 0));
                }
                _count = recordCount;
            }
            return rs;
        }

        /// <summary>
        /// The direction of sorting in the order by query
        /// </summary>
        protected virtual string GetSortDirectionString()
        {
            if (SortDirection == ListSortDirection.Descending)
                return "DESC";
            else
                return "ASC";
        }

        /// <summary>
        /// The SQL ORDER BY query
        /// </summary>
        protected virtual string GetSortClause()
        {
            if (SortField == null)
                return null;

            return SortField + " {0}";
        }

        /// <summary>
        /// Gets the query string for this recordset
        /// </summary>
        /// <param name="includeSort">if true the sort field is added to the SQL
        /// query</param>
        protected virtual string GetQueryString(bool includeSort)
        {
            if (_selectClause == null)
                throw new InvalidQuery("", "SelectClause has not been set", null);

            string queryString = _selectClause;

            if (_whereClause != null)
                queryString += " WHERE " + _whereClause;

            if (_groupByClause != null)
                queryString += " GROUP BY " + _groupByClause;

            if (_havingClause != null)
                queryString += " HAVING " + _havingClause;
            
            if (includeSort)
            {
                string orderClause = GetSortClause();
                if (orderClause != null && orderClause.Trim().Length > 0)
                {
                    queryString += " ORDER BY " + 
                        string.Format(orderClause, GetSortDirectionString());
                }
            }

            return queryString;
        }

        /// <summary>
        /// Returns a string representation of the value specified which can be used with the 
        /// primary key field in the recordset
        /// </summary>
        /// <param name="primaryKeyValue">value to turn into a query string</param>
        protected virtual string GetPrimaryKeyString(object primaryKeyValue)
        {
            if (_primaryKey == null)
                return null;
            
            Recordset rs = GetRecordset();
            string valueString;
            switch (rs.Fields[_primaryKey].Type)
            {
                case DataTypeEnum.adBSTR:
                case DataTypeEnum.adChar:
                case DataTypeEnum.adWChar:
                case DataTypeEnum.adVarChar:
                case DataTypeEnum.adLongVarChar:
                case DataTypeEnum.adVarWChar:
                case DataTypeEnum.adLongVarWChar:
                    valueString = string.Format("'{0}'", Convert.ToString(primaryKeyValue).Replace("'", "''"));
                    break;
                default:
                    valueString = string.Format("{0}", primaryKeyValue);
                    break;
            }

            return valueString;
        }

        /// <summary>
        /// Create a new virtual record from the ADO recordset
        /// </summary>
        /// <param name="recordset"></param>
        /// <returns></returns>
        protected virtual VirtualRecord CreateVirtualRecord(Recordset rs)
        {
            VirtualRecord vr = _recordConstructor.Invoke(null) as VirtualRecord;
            vr.Initialize(this, rs);
            return vr;
        }

        /// <summary>
        /// Called when a record in the recordset is updated
        /// </summary>
        /// <param name="index">of the record</param>
        protected internal virtual void OnRecordUpdated(int index)
        {
            OnListChanged(
                new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }

        /// <summary>
        /// Called when a new record is added to the recordset
        /// </summary>
        /// <param name="index">of the record posted</param>
        protected internal virtual void OnRecordAdded(int index) 
        {
            OnListChanged(
                new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        /// <summary>
        /// Called when the list is changed (reset or refreshed) - raises the
        /// ListChanged event to notify our client
        /// </summary>
        protected internal virtual void OnListChanged(ListChangedEventArgs e)
        {
            ResetCachedValues();
            if (_suspendChangeNotificationCount <= 0 && _listChanged != null)
            {
                this._listChanged(this, e);
            }
        }

        /// <summary>
        /// Gets the record at the index specified
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual VirtualRecord GetVirtualRecord(int index)
        {
            if (index != _lastIndex)
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index", 
                        "index must be less then Count and greater than or equal to zero");
                }
                Recordset rs = GetRecordset();
                rs.AbsolutePosition = (PositionEnum) (index + 1);
                _lastRecord = CreateVirtualRecord(rs);
                _lastIndex = index;
            }
            return _lastRecord;
        }   

        /// <summary>
        /// Gets the index of the record corresponding to the value given
        /// </summary>
        /// <param name="value">value to search for</param>
        /// <returns></returns>
        protected virtual int IndexOf(object value)
        {
            if (value is VirtualRecord)
            {
                VirtualRecord vr = value as VirtualRecord;
                if (vr.VirtualRecordset == this)                
                    return vr.RecordsetIndex;
                else if (vr.VirtualRecordset.SelectClause != SelectClause)
                    return -1;
                else
                    return FindUsingPrimaryKey(vr.PrimaryKeyValue);
            }
            else
                return -1;
        }

        #endregion

        #region IList Members

        object IList.this[int index] 
        {
            get { return GetVirtualRecord(index); }
            set { throw new NotImplementedException(); }
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value);
        }

        bool IList.Contains(object value)
        {
            return (IndexOf(value) >= 0);
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        void IList.Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        void IList.RemoveAt(int index)
        {
            VirtualRecord record = this[index];
            record.Delete(true);
        }

        void IList.Remove(object value)
        {
            if (!(value is VirtualRecord))
                throw new ArgumentException("value is not a VirtualRecord");
            VirtualRecord record = value as VirtualRecord;
            if (record.VirtualRecordset != this)
                throw new ArgumentException("value does not belong to this VirtualRecordset");
            record.Delete(true);
        }

        void IList.Clear()
        {
            throw new NotImplementedException();
        }

        int IList.Add(object value)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IBindingList Members

        bool IBindingList.SupportsSorting
        {
            get { return true; }
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            _sortDirection = direction;
            _sortField = property.Name;
            ResetCachedValues();
            OnListChanged(
                new ListChangedEventArgs(ListChangedType.Reset, 0));
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get 
            {
                if (_sortField != null)
                    return RecordBindingProperties[_sortField];
                else
                    return null;
            }
        }

        void IBindingList.RemoveSort()
        {
            _sortField = null;
            ResetCachedValues();
            OnListChanged(
                new ListChangedEventArgs(ListChangedType.Reset, 0));
        }

        bool IBindingList.IsSorted
        {
            get { return (_sortField != null); }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { return _sortDirection; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        object IBindingList.AddNew()
        {
            throw new NotSupportedException();
        }

        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        bool IBindingList.AllowRemove
        {
            get { return true; }
        }

        void IBindingList.AddIndex(PropertyDescriptor property)
        {

        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
        }


        #endregion

        #region ITypedList Members

        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return RecordBindingProperties;
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return TableName;
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// The number of records in this recordset
        /// </summary>
        public int Count
        {
            get 
            {
                if (_version == 0 || _count == -1)
                    GetRecordset();

                return _count;
            }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }


        private class Enumerator : IEnumerator
        {
            private VirtualRecordset _list;
            private int _index;

            public Enumerator(VirtualRecordset list)
            {
                _list = list;
                _index = -1;
            }
            #region IEnumerator Members

            public void Reset()
            {
                _index = -1;
            }

            public object Current
            {
                get { return _list[_index]; }
            }

            public bool MoveNext()
            {
                if (_index < (_list.Count - 1))
                {
                    _index++;
                    return true;
                }
                else
                    return false;
            }
            #endregion
        }

        #endregion
    }
}
