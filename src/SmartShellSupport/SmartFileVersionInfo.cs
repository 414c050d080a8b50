using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SmartShellSupport
{
	/// <summary>
	/// Describes one file of the application: its name within the install folder, its size and its content.
	/// The server sends these infos; SmartShell compares them with those of its local files.
	/// </summary>
	public class SmartFileVersionInfo
	{
		/// <summary>
		/// Name of the file within the install folder
		/// </summary>
		public string FileName;

		/// <summary>
		/// Size of the file in bytes
		/// </summary>
		public long FileSize;

		/// <summary>
		/// MD5 of the file content, base64 encoded, to tell two copies apart
		/// </summary>
		public string FileHash;

		/// <summary>
		/// Retrieves the infos of every file of the given folder
		/// </summary>
		public static SmartFileVersionInfo[] GetDirectoryFilesInfo( string path)
		{
			string[] fileNames = Directory.GetFiles( path);
			SmartFileVersionInfo[] infos = new SmartFileVersionInfo[ fileNames.Length];
			for ( int i=0; i<fileNames.Length ; i++ )
			{
				infos[i] = new SmartFileVersionInfo();
				infos[i].FileName = Path.GetFileName( fileNames[i]);
				using ( FileStream stream = File.OpenRead( fileNames[i]))
				{
					infos[i].FileSize = stream.Length;
					infos[i].FileHash = Convert.ToBase64String( MD5.Create().ComputeHash( stream));
				}
			}
			return infos;
		}

		/// <summary>
		/// Returns the version of the running SmartShell assembly
		/// </summary>
		public static string GetCurrentAssemblyVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
