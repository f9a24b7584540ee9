using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using IxtaVik;

namespace JalraRex.MasterDB {
    /// <summary>
    /// A row of the master database (user or group). Its values live in Row, a TzDataRow of the
    /// table, so the entity's properties, the filters of Import and the exports of Row see one set
    /// of values; the database columns are the mapped properties.
    /// </summary>
    public abstract class MasterDBEntity {
        protected MasterDBEntity(TzTable table) {
            Row = new TzDataRow(table);
        }

        [NotMapped]
        public TzDataRow Row { get; private set; }

        /// <summary>A copy of Row.</summary>
        [NotMapped]
        public TzDataRow RowCopy { get { return (TzDataRow)Row.Clone(); } }

        /// <summary>The values of another row (only the filter's fields when one is given).</summary>
        public void Import(TzDataRow row, TzFilter filter = null) {
            Row.Import(row, filter);
        }

        public void Import(DataRow row, TzFilter filter = null) {
            Row.Import(row, filter);
        }

        protected string GetString(Enum field) { return Row[field].IsNull ? null : Row[field].StringValue; }
        protected int GetInt(Enum field) { return Row[field].IsNull ? -1 : Row[field].IntValue; }
        protected bool GetBool(Enum field) { return Row[field].BooleanValue; }
        protected DateTime GetDate(Enum field) { return Row[field].IsNull ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : Row[field].DateTimeValue; }
        protected void Set(Enum field, object value) { Row[field].Value = value ?? DBNull.Value; }
        /// <summary>Bytes kept as base64 text.</summary>
        protected byte[] Bytes(Enum field) { string s = GetString(field); return s == null ? null : Convert.FromBase64String(s); }
        protected void SetBytes(Enum field, byte[] value) { Set(field, value == null ? null : Convert.ToBase64String(value)); }
    }
}
