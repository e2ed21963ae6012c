using System.Reflection;

// The name, version, copyright and description that StreamDir's usage banner shows.
[assembly: AssemblyDescription("Finds all NTFS streams in the specified directory path.")]
[assembly: AssemblyCopyright("Copyright (c) the StreamDir developers")]
[assembly: AssemblyVersion("1.0")]
