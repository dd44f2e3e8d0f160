using System;

namespace ImageGear.Core
{
	/// <summary>
	/// The library's error, carrying one of the ImGearErrorCodes.
	/// </summary>
	[Serializable]
	public class ImGearException: Exception
	{
		private readonly ImGearErrorCodes _errorCode;

		private ImGearException(ImGearErrorCodes errorCode, string message)
			: base(message)
		{
			_errorCode = errorCode;
		}

		/// <summary>
		/// The code of the error.
		/// </summary>
		public ImGearErrorCodes ErrorCode
		{
			get { return _errorCode; }
		}

		/// <summary>
		/// Throws an ImGearException with the code, a message and the values that go with it.
		/// </summary>
		public static void ThrowError(ImGearErrorCodes errorCode, string message, params object[] values)
		{
			string text = errorCode.ToString();
			if (!String.IsNullOrEmpty(message))
				text += ": " + message;
			if (values != null && values.Length > 0)
				text += " (" + String.Join(", ", values) + ")";
			throw new ImGearException(errorCode, text);
		}

		/// <summary>
		/// Throws an ImGearException with the code alone.
		/// </summary>
		public static void ThrowError(ImGearErrorCodes errorCode)
		{
			ThrowError(errorCode, null);
		}
	}
}
