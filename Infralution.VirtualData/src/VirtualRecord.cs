#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using ADODB;

#endregion

namespace Infralution.VirtualData
{
    /// <summary>
    /// A VirtualRecord holds the field values of one record of a VirtualRecordset.
    /// </summary>
    /// <remarks>
    /// Derive from VirtualRecord (and set VirtualRecordset.VirtualRecordType) to give
    /// records typed properties that read and set the fields by name.
    /// </remarks>
    public class VirtualRecord
    {
        #region private fields

        private VirtualRecordset _virtualRecordset;
        private int _recordsetIndex = -1;

        // field values as read from the database and those set since
        private Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, object> _changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region properties

        /// <summary>
        /// The recordset this record belongs to
        /// </summary>
        [Browsable(false)]
        public VirtualRecordset VirtualRecordset
        {
            get { return _virtualRecordset; }
        }

        /// <summary>
        /// The index of this record in its recordset (-1 for a new record)
        /// </summary>
        [Browsable(false)]
        public int RecordsetIndex
        {
            get { return _recordsetIndex; }
        }

        /// <summary>
        /// The value of the primary key field of this record
        /// </summary>
        [Browsable(false)]
        public object PrimaryKeyValue
        {
            get { return this[_virtualRecordset.PrimaryKey]; }
        }

        /// <summary>
        /// Gets or sets the value of the given field - set values are written by Update
        /// </summary>
        /// <param name="fieldName">name of the field</param>
        public object this[string fieldName]
        {
            get
            {
                object value;
                if (!_changes.TryGetValue(fieldName, out value))
                    _values.TryGetValue(fieldName, out value);
                return value;
            }
            set { _changes[fieldName] = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Writes the record to the database - a new record is inserted, an existing
        /// one has its changed fields updated
        /// </summary>
        public virtual void Update()
        {
            Fields fields = _virtualRecordset.GetRecordset().Fields;
            Command command = new Command();
            command.ActiveConnection = _virtualRecordset.VirtualConnection.Connection;
            List<string> fieldNames = new List<string>(_changes.Keys);
            foreach (string fieldName in fieldNames)
                AddParameter(command, fields[fieldName], _changes[fieldName]);

            if (_recordsetIndex < 0)
            {
                command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _virtualRecordset.TableName,
                    string.Join(", ", fieldNames.ToArray()), string.Join(", ", fieldNames.ConvertAll(f => "?").ToArray()));
            }
            else
            {
                if (fieldNames.Count == 0)
                    return;
                string primaryKey = _virtualRecordset.PrimaryKey;
                command.CommandText = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?", _virtualRecordset.TableName,
                    string.Join(" = ?, ", fieldNames.ToArray()), primaryKey);
                AddParameter(command, fields[primaryKey], _values[primaryKey]);
            }
            object recordsAffected;
            object parameters = Missing.Value;
            command.Execute(out recordsAffected, ref parameters, (int)ExecuteOptionEnum.adExecuteNoRecords);

            foreach (string fieldName in fieldNames)
                _values[fieldName] = _changes[fieldName];
            _changes.Clear();
            _virtualRecordset.Refresh(false);
            if (_recordsetIndex < 0)
            {
                _recordsetIndex = _virtualRecordset.FindUsingPrimaryKey(PrimaryKeyValue);
                _virtualRecordset.OnRecordAdded(_recordsetIndex);
            }
            else
            {
                _virtualRecordset.OnRecordUpdated(_recordsetIndex);
            }
        }

        /// <summary>
        /// Deletes the record from the database.  If refresh is true the recordset
        /// is refreshed to requery the database.
        /// </summary>
        public virtual void Delete(bool refresh)
        {
            _virtualRecordset.DeleteUsingPrimaryKey(PrimaryKeyValue, refresh);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Initialize the record from the current row of the ADO recordset
        /// </summary>
        protected internal virtual void Initialize(VirtualRecordset recordset, Recordset rs)
        {
            _virtualRecordset = recordset;
            _recordsetIndex = (int)rs.AbsolutePosition - 1;
            foreach (Field field in rs.Fields)
                _values[field.Name] = field.Value;
        }

        /// <summary>
        /// Initialize a new record to be added to the recordset by Update
        /// </summary>
        protected internal virtual void InitializeNew(VirtualRecordset recordset)
        {
            _virtualRecordset = recordset;
        }

        #endregion

        private static void AddParameter(Command command, Field field, object value)
        {
            command.Parameters.Append(command.CreateParameter(field.Name, field.Type,
                ParameterDirectionEnum.adParamInput, field.DefinedSize, value));
        }
    }
}
