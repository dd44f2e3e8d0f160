/*
 * Moves one named document's content between a stream and a database over a caller-supplied
 * SqlConnection. Every command detail (stored procedure or text, command text, parameter name,
 * type and optional size) is read from SqlImageDataProvider on each call. GetStream runs a reader
 * keyed by the name and returns the first row's value as a UTF-8 MemoryStream at position 0.
 * SetStream reads the given stream as text and sends it with the name as a non-query. The
 * connection is neither opened nor closed here, so it must already be open before either stream
 * method runs.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO;

using ImageGear.Core;
using ImageGear.Web.DataProviders;
using Annotations.Marks;


namespace App.DocumentStorage
{
	/// <summary>
	/// Reads and stores a named document through an SQL connection.
	/// </summary>
	internal sealed class SqlDocumentEntry
	{
		/// <summary>
		/// Set by the constructor and cleared by AfterCommit and AfterRollback; neither stream
		/// method reads it.
		/// </summary>
		bool isPersistent;
		/// <summary>
		/// Sent as the key parameter value by both GetStream and SetStream.
		/// </summary>
		string PictureName;
		SqlConnection cls_SColl;
		/// <summary>
		/// A null connection is kept as given; GetStream then returns null and
		/// SetStream does nothing.
		/// </summary>
		internal SqlDocumentEntry(string fName, bool isPObj, SqlConnection cls_MyCol)
		{
			isPersistent = isPObj;
			PictureName = fName;
			cls_SColl = cls_MyCol;
		}
		internal System.IO.Stream GetStream()
		{
			// With no connection there is nothing to query, so callers get null rather than an
			// empty stream.
			if (cls_SColl == null)
				return null;
			SqlCommand _cmd;
			MemoryStream ms = null;
			//Initialize the command.
			if (cls_SColl != null)
			{
				try
				{
					_cmd = cls_SColl.CreateCommand();
					// Mode code 2 runs CommandText as a stored procedure; any other value runs it
					// as plain SQL.
					if (SqlImageDataProvider.GetCommandModeCode() == 2)
					{
						_cmd.CommandType = CommandType.StoredProcedure;
					}
					else
					{
						_cmd.CommandType = CommandType.Text;
					}
					_cmd.CommandText = SqlImageDataProvider.GetPathColumnName();
					int dataLen = PictureName.Length;
					try {
						// With the override the parameter is declared with an explicit size;
						// otherwise only name and type are set. In both cases SqlParameterValue
						// converts the name to the configured type.
						if (SqlImageDataProvider.GetUseParameterSizeOverride())
						{
							_cmd.Parameters.Add(SqlImageDataProvider.GetParameterName(), SqlImageDataProvider.GetParameterType(), SqlImageDataProvider.GetParameterSize());
							_cmd.Parameters[SqlImageDataProvider.GetParameterName()].SqlValue = new SqlParameterValue(
     SqlImageDataProvider.GetParameterType(), PictureName).GetConvertedValue();
						}
						else
						{
							_cmd.Parameters.Add(SqlImageDataProvider.GetParameterName(), SqlImageDataProvider.GetParameterType());
							_cmd.Parameters[SqlImageDataProvider.GetParameterName()].SqlValue = new SqlParameterValue(
     SqlImageDataProvider.GetParameterType(), PictureName).GetConvertedValue();
						}
					}
					catch (Exception ex)
					{
						// This InvalidDataException is caught by the outer handler and rewrapped,
						// so for any failure in GetStream the caller sees
						// InvalidOperationException.
						string strErr = string.Format(
						   System.Globalization.CultureInfo.InvariantCulture,
						   "\nFailed to add input parameter :" + SqlImageDataProvider.GetParameterName() + "\n"
						   + " : \n" + ex.Message);
						throw new System.IO.InvalidDataException(strErr);
					}

					//Run the command and read the results into a stream.
					SqlDataReader dr = _cmd.ExecuteReader();
					try
					{

					string handle = string.Empty;
					ms = new MemoryStream();

					// Only the first row is read and any further rows are ignored. The DBNull test
					// uses the column named by GetTableName, while the text written comes from
					// ordinal 0.
					if (dr.HasRows)
					{
						dr.Read();

						handle = dr.IsDBNull(dr.GetOrdinal(SqlImageDataProvider.GetTableName())) ? null : dr[0].ToString();
						if (handle != null)
						{
							// For a value "abc" the stream holds 3 bytes and is rewound so the
							// caller reads from the start.
							Byte[] byBytes = System.Text.Encoding.UTF8.GetBytes(handle);
							ms.Write(byBytes, 0, byBytes.Length);
							ms.Seek((long)0, SeekOrigin.Begin);
							return ms;
						}
						// A DBNull value and a query with no rows both yield an empty stream at
						// position 0, so a caller cannot tell them apart.
						ms.Write(new Byte[] { }, 0, 0);
						ms.Flush();
						ms.Seek((long)0, SeekOrigin.Begin);

						return ms;
					}
					ms.Write(new Byte[] { }, 0, 0);
					ms.Flush();
					ms.Seek((long)0, SeekOrigin.Begin);

					return ms;
					}
					finally
					{
						// Closes the reader on every path, including the early returns above; the
						// connection itself stays open.
						dr.Close();
					}
				}
				catch (Exception ex)
				{
					string strErr = string.Format(
						  System.Globalization.CultureInfo.InvariantCulture,
						  "\nFailed to create input parameter :" + SqlImageDataProvider.GetParameterName() + "\n"
						  + " : \n" + ex.Message);
					throw new System.InvalidOperationException(strErr);
				}
			}
			return ms;
		}

		internal void SetStream(System.IO.Stream stm)
		{
			// With no connection the write is silently skipped.
			if (cls_SColl == null)
				return;
			try
			{
				SqlCommand _cmd = cls_SColl.CreateCommand();
				// Unlike GetStream, the command type here comes from GetParamModeCode; code 2
				// again means stored procedure.
				if (SqlImageDataProvider.GetParamModeCode() == 2)
				{
					_cmd.CommandType = CommandType.StoredProcedure;
				}
				else
				{
					_cmd.CommandType = CommandType.Text;
				}
				_cmd.CommandText = SqlImageDataProvider.GetValueColumnName();

				int dataLen = PictureName.Length;

				SqlParameter ace_PictureName;
				SqlParameter ace_PictureData;

				// The whole stream is read as text; a null or empty result becomes an empty
				// string, so the data parameter never carries null.
				string strImageData = OptionalStmFromFileStream(stm);
				if (string.IsNullOrEmpty(strImageData))
				{
					strImageData = string.Empty;
				}
				try
				{
					if (SqlImageDataProvider.GetUseParameterSizeOverride())
					{
						ace_PictureName = new SqlParameter(SqlImageDataProvider.GetParameterName(), SqlImageDataProvider.GetParameterType(), SqlImageDataProvider.GetParameterSize());
						_cmd.Parameters.Add(ace_PictureName);
						_cmd.Parameters[SqlImageDataProvider.GetParameterName()].SqlValue = new SqlParameterValue(
		  SqlImageDataProvider.GetParameterType(), PictureName).GetConvertedValue();
					}
					else
					{
						// Without the size override the parameter type is inferred from the string
						// value rather than taken from GetParameterType.
						ace_PictureName = new SqlParameter(SqlImageDataProvider.GetParameterName(), (object)PictureName);
						_cmd.Parameters.Add(ace_PictureName);
					}

					// The data parameter is named by GetLabelColumnName.
					ace_PictureData = new SqlParameter(SqlImageDataProvider.GetLabelColumnName(), (object)strImageData);
					_cmd.Parameters.Add(ace_PictureData);
				}
				catch (Exception ex)
				{
					string strErr = string.Format(
						 System.Globalization.CultureInfo.InvariantCulture,
						 "\nFailed to add input parameters :(" + SqlImageDataProvider.GetParameterName() + ")\n"
						 + " : \n" + ex.Message);
					throw new System.IO.InvalidDataException(strErr);
				}
				_cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				// Any failure, including the InvalidDataException thrown above, surfaces as a new
				// InvalidDataException carrying the inner message.
				string strErr = string.Format(
					System.Globalization.CultureInfo.InvariantCulture,
					"\nFailed to create input parameters :(" + SqlImageDataProvider.GetParameterName() + ")\n"
					+ " : \n" + ex.Message);
				throw new System.IO.InvalidDataException(strErr);
			}
		}
		internal void AfterCommit()
		{
			// Commit and rollback have the same effect here: the entry is no longer marked
			// persistent.
			isPersistent = false;
		}

		internal void AfterRollback()
		{
			isPersistent = false;
		}

		/// <summary>
		/// Seeks to 0 first, so a stream that was already read is read again in full; the stream
		/// must therefore be seekable. Disposing the StreamReader also closes the passed stream, so
		/// SetStream's caller cannot reuse it afterwards.
		/// </summary>
		string OptionalStmFromFileStream(System.IO.Stream MemStmDIB)
		{
			string strMustack = string.Empty;
			MemStmDIB.Seek((long)0, SeekOrigin.Begin);
			using (StreamReader reader = new StreamReader(MemStmDIB))
			{
				strMustack = reader.ReadToEnd();
			}
			return strMustack;
		}
	}

}//Namespace
