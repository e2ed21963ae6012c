using System;
using System.IO;
using System.Collections;
using System.Reflection;

using StreamSuite;
using StreamSuite.StreamBase;

namespace StreamSuite.StreamDir {
	/// <summary>
	/// class StreamDir - Finds all NTFS streams in the specified directory path.
	/// </summary>
	public class StreamDir {
		/// <summary>
		/// entry point of the application.
		/// </summary>
		/// <param name="args">specified arguments</param>
		/// <returns>0 if successful, 1 otherwise.</returns>
		[STAThreadAttribute]
		public static int Main(string[] args) {
			string fileSpec = null;
			bool showDefaultStreams = false;
			bool recurse = false;

			foreach (string arg in args) {
				switch (arg) {
					case "-a":
						showDefaultStreams = true;
						break;
					case "-s":
						recurse = true;
						break;
					case "-?": // fall through for all help requests
					case "-h":
					case "--help":
						_EchoUsage();
						return 0;
					default:
						if (fileSpec == null) {
							fileSpec = arg;
						} else {
							Console.Error.WriteLine("invalid syntax: too many patterns specified: '" + arg + "'");
							_EchoUsage();
							return 1;
						}
						break;
				}
			}

			if (fileSpec == null) {
				fileSpec = ".\\*.*";
			}

			try {
				string srcDir = null;
				string fileMask = null;

				try {
					string fullPath = Path.GetFullPath(fileSpec);
					DirectoryInfo dir = new DirectoryInfo(fullPath);

					// A path that names an existing directory scans every file in it; otherwise
					// the last segment is taken as the wildcard mask and its parent as the
					// directory.
					if (dir.Exists) {
						srcDir = fullPath;
						fileMask = "*.*";
					} else {
						srcDir = Path.GetDirectoryName(fullPath);
						fileMask = Path.GetFileName(fullPath);
					}
				} catch {
					fileMask = Path.GetFileName(fileSpec);
					try {
						srcDir = Path.GetFullPath(Path.GetDirectoryName(fileSpec));
					} catch {
						// If even the directory part cannot be resolved, the scan falls back to
						// the current directory with the parsed mask.
						srcDir = Directory.GetCurrentDirectory();
					}
				}

				long filesScanned = 0;
				long streamsLocated = 0;
				long streamsSize = 0;
				_ScanAndDisplay(srcDir, fileMask, recurse, showDefaultStreams, ref filesScanned, ref streamsLocated, ref streamsSize);
				Console.WriteLine("{0,15:n0} file(s) scanned.", filesScanned);
				Console.WriteLine("{0,15:n0} byte(s) in {1:n0} stream(s)", streamsSize, streamsLocated);
			} catch (ReadException re) {
				// ReadException and WriteException carry a numeric error code in Message;
				// int.Parse throws if that text is not a number.
				Util.DefaultReadErrorHandler(int.Parse(re.Message), fileSpec);
				return 1;
			} catch (WriteException we) {
				Util.DefaultWriteErrorHandler(int.Parse(we.Message), fileSpec);
				return 1;
			} catch (Exception e) {
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Scan & display NTFS stream information on all files, given a directory and a file mask.
		/// </summary>
		/// <param name="directory">path of the directory</param>
		/// <param name="fileMask">wildcard file mask for files in the search directory to consider</param>
		/// <param name="recurse">true to recurse subdirectories, false otherwise</param>
		/// <param name="showDefaultStreams">true to include default streams in the total count</param>
		/// <param name="numFilesScanned">total number of files scanned</param>
		/// <param name="numStreamsFound">total number of streams found</param>
		/// <param name="altStreamSize">total amount of data in the streams found</param>
		private static void _ScanAndDisplay(string directory, string fileMask, bool recurse, bool showDefaultStreams, ref long numFilesScanned, ref long numStreamsFound, ref long altStreamSize) {
			bool dirHeaderEchoed = false;
			string[] fileList = Directory.GetFiles(directory, fileMask);
			foreach (string filePath in fileList) {
				try {
					Hashtable streamList = Core.GetStreamInfos(filePath);
					++numFilesScanned;
					// A file is listed when it has more than one stream, meaning it holds at least
					// one beyond the default, or when default streams are requested.
					if (showDefaultStreams || 1 < streamList.Count) {
						// The directory header is printed once, and only when the directory has a
						// file to list, so folders without alternate streams stay silent.
						if (!dirHeaderEchoed) {
							dirHeaderEchoed = true;
							Console.WriteLine("\n    Directory of " + directory + "\n");
						}
						Console.WriteLine(Path.GetFileName(filePath));
					}
					foreach (DictionaryEntry streamInfo in streamList) {
						// The unnamed default data stream is keyed as "::$DATA"; every other key
						// is an alternate stream.
						bool altStream = "::$DATA" != streamInfo.Key.ToString();

						if (showDefaultStreams || altStream) {
							++numStreamsFound;

							// The stream size is read back from its string form, so each table
							// value must format as a whole number.
							altStreamSize += long.Parse(streamInfo.Value.ToString());

							Console.WriteLine("{0,14:n0} {1}", streamInfo.Value, streamInfo.Key);
						}
					}
				} catch (ReadException) {
					Console.Error.WriteLine("access denied: '{0}'", filePath);
					// Unreadable files are skipped and not counted as scanned, since the counter
					// rises only after GetStreamInfos succeeds.
					continue; // ignore these files
				}
			}

			// recurse down into the subdirs of the current dir
			if (recurse) {
				string[] dirList = Directory.GetDirectories(directory);

				foreach (string dir in dirList) {
					try {
						// Guards against recursing into the current or parent entries, which would
						// loop without end.
						if (!dir.EndsWith("\\.") && !dir.EndsWith("\\..")) {
							_ScanAndDisplay(dir, fileMask, recurse, showDefaultStreams, ref numFilesScanned, ref numStreamsFound, ref altStreamSize);
						}
					} catch (Exception) {
						Console.Error.WriteLine("access denied to path: '{0}'", dir);
						continue; // next!  recurse!
					}
				}
			}
		}

		/// <summary>
		/// Show usage banner.
		/// </summary>
		private static void _EchoUsage() {
			Assembly assembly = Assembly.GetExecutingAssembly();
			AssemblyName assemblyName = assembly.GetName();
			string appName = assemblyName.Name;
			string appVersion = assemblyName.Version.Major + "." + assemblyName.Version.Minor;
			string appExeName = Path.GetFileNameWithoutExtension(assembly.Location);
			// Indexing [0] assumes the assembly declares a description attribute; without one this
			// throws.
			string appDesc = ((AssemblyDescriptionAttribute)(assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0])).Description;
			string appCopyright = ((AssemblyCopyrightAttribute)(assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0])).Copyright;

			Console.WriteLine("{0} {1} {2,55}", appName, appVersion, appCopyright);
			Console.WriteLine("{0}\n", appDesc);

			Console.WriteLine("Usage:");
			Console.WriteLine("\t{0} [<options>] [<file spec>]", appExeName);
			Console.WriteLine();
			Console.WriteLine("Options:");
			Console.WriteLine("\t-a  also show default streams");
			Console.WriteLine("\t-s  recurse subdirectories");
		}
	}
}
