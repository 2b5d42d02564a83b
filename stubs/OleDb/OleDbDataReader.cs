// Stands in for the Windows OLE DB provider stack off Windows: reads the rows of the ODBC reader
// that runs the command.
using System.Collections;
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
	/// <summary>
	/// GetSchemaTable is not overridden, so the DbDataReader base throws NotSupportedException,
	/// unlike OleDbDataReader, which returns the column schema.
	/// </summary>
	public sealed class OleDbDataReader : DbDataReader
	{
		internal OleDbDataReader(OdbcDataReader reader)
		{
			Odbc_ = reader;
		}

		public override int Depth => Odbc_.Depth;

		public override int FieldCount => Odbc_.FieldCount;

		public override bool HasRows => Odbc_.HasRows;

		public override bool IsClosed => Odbc_.IsClosed;

		public override int RecordsAffected => Odbc_.RecordsAffected;

		public override object this[int ordinal] => Odbc_[ordinal];

		public override object this[string name] => Odbc_[name];

		public override bool GetBoolean(int ordinal) => Odbc_.GetBoolean(ordinal);

		public override byte GetByte(int ordinal) => Odbc_.GetByte(ordinal);

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => Odbc_.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

		public override char GetChar(int ordinal) => Odbc_.GetChar(ordinal);

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => Odbc_.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

		public override string GetDataTypeName(int ordinal) => Odbc_.GetDataTypeName(ordinal);

		public override DateTime GetDateTime(int ordinal) => Odbc_.GetDateTime(ordinal);

		public override decimal GetDecimal(int ordinal) => Odbc_.GetDecimal(ordinal);

		public override double GetDouble(int ordinal) => Odbc_.GetDouble(ordinal);

		public override IEnumerator GetEnumerator() => Odbc_.GetEnumerator();

		public override Type GetFieldType(int ordinal) => Odbc_.GetFieldType(ordinal);

		public override float GetFloat(int ordinal) => Odbc_.GetFloat(ordinal);

		public override Guid GetGuid(int ordinal) => Odbc_.GetGuid(ordinal);

		public override short GetInt16(int ordinal) => Odbc_.GetInt16(ordinal);

		public override int GetInt32(int ordinal) => Odbc_.GetInt32(ordinal);

		public override long GetInt64(int ordinal) => Odbc_.GetInt64(ordinal);

		public override string GetName(int ordinal) => Odbc_.GetName(ordinal);

		public override int GetOrdinal(string name) => Odbc_.GetOrdinal(name);

		public override string GetString(int ordinal) => Odbc_.GetString(ordinal);

		public override object GetValue(int ordinal) => Odbc_.GetValue(ordinal);

		public override int GetValues(object[] values) => Odbc_.GetValues(values);

		public override bool IsDBNull(int ordinal) => Odbc_.IsDBNull(ordinal);

		public override bool NextResult() => Odbc_.NextResult();

		public override bool Read() => Odbc_.Read();

		public override void Close() => Odbc_.Close();

		OdbcDataReader Odbc_;
	}
}
