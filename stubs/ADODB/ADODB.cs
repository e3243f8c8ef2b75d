/*
 * Stand-in for ADODB, the ActiveX Data Objects COM library of Windows, which no package registry
 * serves. It holds only the members this project calls and hands the work on to System.Data.Odbc,
 * so its connection strings are ODBC ones (DSN=...; or Driver=...;Database=...). A Recordset is
 * always a client-side static copy of the rows its query returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace ADODB
{
    public enum DataTypeEnum
    {
        adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adBSTR = 8, adBoolean = 11, adVariant = 12,
        adBigInt = 20, adChar = 129, adWChar = 130, adNumeric = 131, adDBTimeStamp = 135,
        adVarChar = 200, adLongVarChar = 201, adVarWChar = 202, adLongVarWChar = 203
    }

    public enum PositionEnum { adPosEOF = -3 }

    public enum SearchDirectionEnum { adSearchForward = 1 }

    public enum CommandTypeEnum { adCmdText = 1 }

    public enum ExecuteOptionEnum { adExecuteNoRecords = 128 }

    public enum CursorLocationEnum { adUseClient = 3 }

    public enum CursorTypeEnum { adOpenStatic = 3 }

    public enum LockTypeEnum { adLockReadOnly = 1 }

    public enum ParameterDirectionEnum { adParamInput = 1 }

    public class Connection
    {
        private OdbcConnection _connection;

        public void Open(string connectionString)
        {
            OdbcConnection connection = new OdbcConnection(connectionString);
            connection.Open();
            _connection = connection;
        }

        public void Close()
        {
            _connection.Close();
        }

        public Recordset Execute(string commandText, out object recordsAffected, int options)
        {
            using (OdbcCommand command = CreateCommand(commandText))
            {
                return Run(command, options, out recordsAffected);
            }
        }

        internal OdbcCommand CreateCommand(string commandText)
        {
            return new OdbcCommand(commandText, _connection);
        }

        // Runs the command; a Recordset comes back when it returns rows and adExecuteNoRecords is not asked for.
        internal static Recordset Run(OdbcCommand command, int options, out object recordsAffected)
        {
            Recordset rs = null;
            using (OdbcDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount > 0 && (options & (int)ExecuteOptionEnum.adExecuteNoRecords) == 0)
                {
                    rs = new Recordset();
                    rs.Load(reader);
                }
                reader.Close();
                recordsAffected = reader.RecordsAffected;
            }
            return rs;
        }
    }

    public class Recordset
    {
        private readonly List<object[]> _rows = new List<object[]>();
        private Fields _fields;
        private int _position;

        /// <summary>
        /// The cursor location is only stored in this stub and changes nothing, since every
        /// Recordset is a client-side copy, whereas ADO uses it to choose the cursor engine.
        /// </summary>
        public CursorLocationEnum CursorLocation { get; set; }

        // The rows are read at once into this copy, so it is always static and read-only,
        // whatever cursor and lock types are asked for.
        public void Open(string source, Connection activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options)
        {
            using (OdbcCommand command = activeConnection.CreateCommand(source))
            using (OdbcDataReader reader = command.ExecuteReader())
            {
                Load(reader);
            }
        }

        internal void Load(OdbcDataReader reader)
        {
            _fields = new Fields(this, reader);
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                _rows.Add(row);
            }
            _position = 0;
        }

        internal object[] CurrentRow
        {
            get
            {
                if (EOF)
                    throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
                return _rows[_position];
            }
        }

        public int RecordCount
        {
            get { return _rows.Count; }
        }

        public bool EOF
        {
            get { return _position >= _rows.Count; }
        }

        public PositionEnum AbsolutePosition
        {
            get { return EOF ? PositionEnum.adPosEOF : (PositionEnum)(_position + 1); }
            set
            {
                if ((int)value < 1 || (int)value > _rows.Count)
                    throw new ArgumentOutOfRangeException("value");
                _position = (int)value - 1;
            }
        }

        public Fields Fields
        {
            get { return _fields; }
        }

        public void MoveFirst()
        {
            _position = 0;
        }

        // Finds the next row, from the current one on, that meets a criterion of the form
        // "<field> = <value>", the value a number or a string in single quotes with '' for a
        // quote; leaves EOF true when there is none.
        public void Find(string criteria, int skipRecords, SearchDirectionEnum searchDirection, object start)
        {
            int equals = criteria.IndexOf('=');
            if (equals < 0)
                throw new ArgumentException("Find supports only criteria of the form <field> = <value>", "criteria");
            int ordinal = _fields[criteria.Substring(0, equals).Trim()].Ordinal;
            string text = criteria.Substring(equals + 1).Trim();
            bool quoted = text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'';
            if (quoted)
                text = text.Substring(1, text.Length - 2).Replace("''", "'");
            else if (text.Length > 0 && text[0] == '\'')
                throw new ArgumentException("Unterminated string in criteria", "criteria");

            // The start argument (a bookmark in ADO) and searchDirection are ignored here, so the
            // search always runs forward from the current row plus skipRecords.
            for (_position += skipRecords; _position < _rows.Count; _position++)
            {
                object value = _rows[_position][ordinal];
                if (value == DBNull.Value)
                    continue;
                if (quoted ? Convert.ToString(value) == text : Convert.ToDecimal(value) == decimal.Parse(text))
                    break;
            }
        }
    }

    public class Fields : IEnumerable
    {
        private readonly List<Field> _fields = new List<Field>();

        internal Fields(Recordset recordset, OdbcDataReader reader)
        {
            DataTable schema = reader.GetSchemaTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                _fields.Add(new Field(recordset, i, reader.GetName(i), TypeOf(reader.GetFieldType(i)),
                    schema.Rows[i]["ColumnSize"] as int? ?? 0));
            }
        }

        public Field this[string name]
        {
            get
            {
                Field field = _fields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal: " + name);
                return field;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        private static DataTypeEnum TypeOf(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: return DataTypeEnum.adVarWChar;
                case TypeCode.Int16: return DataTypeEnum.adSmallInt;
                case TypeCode.Int32: return DataTypeEnum.adInteger;
                case TypeCode.Int64: return DataTypeEnum.adBigInt;
                case TypeCode.Single: return DataTypeEnum.adSingle;
                case TypeCode.Double: return DataTypeEnum.adDouble;
                case TypeCode.Decimal: return DataTypeEnum.adNumeric;
                case TypeCode.Boolean: return DataTypeEnum.adBoolean;
                case TypeCode.DateTime: return DataTypeEnum.adDBTimeStamp;
                default: return DataTypeEnum.adVariant;
            }
        }
    }

    public class Field
    {
        private readonly Recordset _recordset;
        private readonly int _ordinal;
        private readonly string _name;
        private readonly DataTypeEnum _type;
        private readonly int _definedSize;

        internal Field(Recordset recordset, int ordinal, string name, DataTypeEnum type, int definedSize)
        {
            _recordset = recordset;
            _ordinal = ordinal;
            _name = name;
            _type = type;
            _definedSize = definedSize;
        }

        internal int Ordinal
        {
            get { return _ordinal; }
        }

        public string Name
        {
            get { return _name; }
        }

        public DataTypeEnum Type
        {
            get { return _type; }
        }

        public int DefinedSize
        {
            get { return _definedSize; }
        }

        /// <summary>
        /// The value is read-only in this stub, unlike ADO, where Field.Value can also be set on an
        /// updatable recordset.
        /// </summary>
        public object Value
        {
            get { return _recordset.CurrentRow[_ordinal]; }
        }
    }

    public class Command
    {
        private readonly Parameters _parameters = new Parameters();

        public Connection ActiveConnection { get; set; }

        public string CommandText { get; set; }

        public Parameters Parameters
        {
            get { return _parameters; }
        }

        public Parameter CreateParameter(string name, DataTypeEnum type, ParameterDirectionEnum direction, int size, object value)
        {
            // Only the value is kept; the name, type, direction and size are dropped, whereas ADO
            // sets them on the new Parameter.
            return new Parameter(value);
        }

        // The statement's ? markers take the appended parameters in order.
        public Recordset Execute(out object recordsAffected, ref object parameters, int options)
        {
            // The parameters argument is ignored, so values passed in it never override the
            // appended ones, unlike ADO.
            using (OdbcCommand command = ActiveConnection.CreateCommand(CommandText))
            {
                foreach (Parameter parameter in _parameters.List)
                {
                    OdbcParameter odbcParameter = command.CreateParameter();
                    odbcParameter.Value = parameter.Value ?? DBNull.Value;
                    command.Parameters.Add(odbcParameter);
                }
                return Connection.Run(command, options, out recordsAffected);
            }
        }
    }

    public class Parameters
    {
        internal readonly List<Parameter> List = new List<Parameter>();

        public void Append(Parameter parameter)
        {
            List.Add(parameter);
        }
    }

    public class Parameter
    {
        internal readonly object Value;

        internal Parameter(object value)
        {
            Value = value;
        }
    }
}
