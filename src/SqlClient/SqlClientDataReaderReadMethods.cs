/*
 * Extension methods on SqlDataReader that read a column by index or by name. They return null for
 * a database NULL and otherwise cast the boxed value to T.
 */
using System;
using System.Data.SqlClient;

namespace DbIdiom.SqlClient
{
	public static class SqlClientDataReaderReadMethods
	{
		#region Read methods that support Nullable types like int?

		public static Nullable<T> ReadNullable<T>(this SqlDataReader reader, int index)
			where T : struct
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}

			// The unboxing cast needs the exact column type, so an int column read as long? throws
			// InvalidCastException.
			return new Nullable<T>((T)reader.GetValue(index));
		}

		public static Nullable<T> ReadNullable<T>(this SqlDataReader reader, string name)
			where T : struct
		{
			return reader.ReadNullable<T>(reader.GetOrdinal(name));
		}

		#endregion

		#region Read methods that non-Nullable types like string

		public static T ReadValue<T>(this SqlDataReader reader, int index)
			where T : class
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}

			return (T)reader.GetValue(index);
		}

		public static T ReadValue<T>(this SqlDataReader reader, string name)
			where T : class
		{
			return reader.ReadValue<T>(reader.GetOrdinal(name));
		}

		#endregion
	}
}
