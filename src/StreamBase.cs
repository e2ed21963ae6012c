using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace StreamSuite.StreamBase {
	/// <summary>
	/// class Core - reads the NTFS streams of a file through the Win32 stream functions.
	/// </summary>
	public class Core {
		/// <summary>
		/// Win32 error code that ends a stream search: the file has no more streams.
		/// </summary>
		private const int ERROR_HANDLE_EOF = 38;

		/// <summary>
		/// one stream as FindFirstStreamW and FindNextStreamW return it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WIN32_FIND_STREAM_DATA {
			public long StreamSize;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 296)]
			public string cStreamName;
		}

		/// <summary>
		/// returns a file's first stream and a search handle, or INVALID_HANDLE_VALUE.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr FindFirstStreamW(string lpFileName, int InfoLevel, out WIN32_FIND_STREAM_DATA lpFindStreamData, int dwFlags);

		/// <summary>
		/// returns the next stream; false after the last or on failure.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool FindNextStreamW(IntPtr hFindStream, out WIN32_FIND_STREAM_DATA lpFindStreamData);

		/// <summary>
		/// ends a search.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool FindClose(IntPtr hFindFile);

		/// <summary>
		/// Lists the streams of a file.
		/// </summary>
		/// <param name="path">path of the file</param>
		/// <returns>each stream's name as Windows gives it ("::$DATA" for the default stream, ":NAME:$DATA" for a named one) mapped to its size as a long; empty when the file has no streams.</returns>
		/// <exception cref="ReadException">the streams cannot be read; Message holds the Win32 error code.</exception>
		public static Hashtable GetStreamInfos(string path) {
			Hashtable streams = new Hashtable();
			WIN32_FIND_STREAM_DATA data;
			IntPtr handle = FindFirstStreamW(path, 0, out data, 0);
			if (handle == new IntPtr(-1)) {
				int firstError = Marshal.GetLastWin32Error();
				if (firstError == ERROR_HANDLE_EOF) {
					return streams;
				}
				throw new ReadException(firstError);
			}
			try {
				do {
					streams[data.cStreamName] = data.StreamSize;
				} while (FindNextStreamW(handle, out data));
				int errorCode = Marshal.GetLastWin32Error();
				if (errorCode != ERROR_HANDLE_EOF) {
					throw new ReadException(errorCode);
				}
			} finally {
				FindClose(handle);
			}
			return streams;
		}
	}

	/// <summary>
	/// class ReadException - a Win32 error met while reading; Message is its decimal code.
	/// </summary>
	public class ReadException : Exception {
		/// <summary>
		/// creates the exception from a Win32 error code.
		/// </summary>
		/// <param name="errorCode">Win32 error code</param>
		public ReadException(int errorCode) : base(errorCode.ToString()) {
		}
	}

	/// <summary>
	/// class WriteException - a Win32 error met while writing; Message is its decimal code.
	/// </summary>
	public class WriteException : Exception {
		/// <summary>
		/// creates the exception from a Win32 error code.
		/// </summary>
		/// <param name="errorCode">Win32 error code</param>
		public WriteException(int errorCode) : base(errorCode.ToString()) {
		}
	}
}
