using System;

namespace StreamSuite {
	/// <summary>
	/// class Util - helpers shared by the suite's programs.
	/// </summary>
	public class Util {
		/// <summary>
		/// Reports a Win32 error met while reading.
		/// </summary>
		/// <param name="errorCode">Win32 error code</param>
		/// <param name="fileSpec">the file spec concerned</param>
		public static void DefaultReadErrorHandler(int errorCode, string fileSpec) {
			string message;
			switch (errorCode) {
				case 2:
					message = "file not found";
					break;
				case 3:
					message = "path not found";
					break;
				case 5:
					message = "access denied";
					break;
				case 32:
					message = "sharing violation";
					break;
				default:
					message = "error " + errorCode;
					break;
			}
			Console.Error.WriteLine("{0}: '{1}'", message, fileSpec);
		}

		/// <summary>
		/// Reports a Win32 error met while writing.
		/// </summary>
		/// <param name="errorCode">Win32 error code</param>
		/// <param name="fileSpec">the file spec concerned</param>
		public static void DefaultWriteErrorHandler(int errorCode, string fileSpec) {
			if (errorCode == 112) {
				Console.Error.WriteLine("disk full: '{0}'", fileSpec);
			} else {
				DefaultReadErrorHandler(errorCode, fileSpec);
			}
		}
	}
}
