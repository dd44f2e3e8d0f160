using System.Diagnostics;

namespace ImageGear.Core
{
	/// <summary>
	/// A problem that did not stop the work, such as a file whose pixels end early: the part that
	/// was read is kept and the warning is reported.
	/// </summary>
	public class ImGearWarning
	{
		private readonly ImGearErrorCodes _errorCode;
		private readonly string _message;

		private ImGearWarning(ImGearErrorCodes errorCode, string message)
		{
			_errorCode = errorCode;
			_message = message;
		}

		/// <summary>
		/// The code of the problem.
		/// </summary>
		public ImGearErrorCodes ErrorCode
		{
			get { return _errorCode; }
		}

		/// <summary>
		/// The description of the problem.
		/// </summary>
		public string Message
		{
			get { return _message; }
		}

		/// <summary>
		/// Reports a warning with the code and message through the trace listeners, and goes on.
		/// </summary>
		internal static void Report(ImGearErrorCodes errorCode, string message)
		{
			ImGearWarning warning = new ImGearWarning(errorCode, message);
			Trace.TraceWarning("{0}: {1}", warning.ErrorCode, warning.Message);
		}
	}
}
