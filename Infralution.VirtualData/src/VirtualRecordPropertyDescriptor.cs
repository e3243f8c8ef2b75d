#region Using directives

using System;
using System.ComponentModel;

#endregion

namespace Infralution.VirtualData
{
    /// <summary>
    /// The binding property for a field of a VirtualRecordset - setting it writes the
    /// value to the database
    /// </summary>
    public class VirtualRecordPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Create a property descriptor for the given recordset field
        /// </summary>
        /// <param name="fieldName">name of the field</param>
        public VirtualRecordPropertyDescriptor(string fieldName)
            : base(fieldName, null)
        {
        }

        public override Type ComponentType
        {
            get { return typeof(VirtualRecord); }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return typeof(object); }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            return ((VirtualRecord)component)[Name];
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            VirtualRecord record = (VirtualRecord)component;
            record[Name] = value;
            record.Update();
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
