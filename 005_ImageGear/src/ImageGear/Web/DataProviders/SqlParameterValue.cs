using System;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// A document identifier, given as text, in the SQL type of the parameter it is passed in.
	/// </summary>
	internal sealed class SqlParameterValue
	{
		private readonly SqlDbType m_type;
		private readonly string m_value;

		internal SqlParameterValue(SqlDbType type, string value)
		{
			m_type = type;
			m_value = value;
		}

		/// <summary>
		/// Converts the text to the parameter's type (invariant culture); a null text gives the
		/// type's null. Types without a conversion here take the text as it is.
		/// </summary>
		internal object GetConvertedValue()
		{
			switch (m_type)
			{
				case SqlDbType.BigInt:
					return m_value == null ? SqlInt64.Null : new SqlInt64(Int64.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.Int:
					return m_value == null ? SqlInt32.Null : new SqlInt32(Int32.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.SmallInt:
					return m_value == null ? SqlInt16.Null : new SqlInt16(Int16.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.TinyInt:
					return m_value == null ? SqlByte.Null : new SqlByte(Byte.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.Bit:
					return m_value == null ? SqlBoolean.Null : new SqlBoolean(Boolean.Parse(m_value));
				case SqlDbType.Decimal:
				case SqlDbType.Money:
				case SqlDbType.SmallMoney:
					return m_value == null ? SqlDecimal.Null : new SqlDecimal(Decimal.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.Float:
					return m_value == null ? SqlDouble.Null : new SqlDouble(Double.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.Real:
					return m_value == null ? SqlSingle.Null : new SqlSingle(Single.Parse(m_value, CultureInfo.InvariantCulture));
				case SqlDbType.UniqueIdentifier:
					return m_value == null ? SqlGuid.Null : new SqlGuid(new Guid(m_value));
				case SqlDbType.DateTime:
				case SqlDbType.SmallDateTime:
				case SqlDbType.Date:
				case SqlDbType.DateTime2:
					return m_value == null ? SqlDateTime.Null : new SqlDateTime(DateTime.Parse(m_value, CultureInfo.InvariantCulture));
				default:
					return m_value == null ? SqlString.Null : new SqlString(m_value);
			}
		}
	}
}
