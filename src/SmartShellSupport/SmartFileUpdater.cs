using System.Net;

namespace SmartShellSupport
{
	/// <summary>
	/// One file that the server publishes: its infos and where it can be downloaded.
	/// Brings the local copy of that file up to date.
	/// </summary>
	public class SmartFileUpdater
	{
		/// <summary>
		/// The server's infos of the file
		/// </summary>
		public SmartFileVersionInfo FileInfo;

		/// <summary>
		/// Where the server offers the file
		/// </summary>
		public string DownloadUrl;

		/// <summary>
		/// Checks if the local copy is missing (null) or differs from the server's file
		/// </summary>
		public bool IsLocalFileOutdated( SmartFileVersionInfo localInfo)
		{
			return localInfo == null || localInfo.FileSize != FileInfo.FileSize || localInfo.FileHash != FileInfo.FileHash;
		}

		/// <summary>
		/// Downloads the file into localPath if the local copy is outdated; a current copy is left alone
		/// </summary>
		public void UpdateLocalFile( SmartFileVersionInfo localInfo, string localPath)
		{
			if ( IsLocalFileOutdated( localInfo))
				using ( WebClient client = new WebClient())
					client.DownloadFile( DownloadUrl, localPath + "\\" + FileInfo.FileName);
		}
	}
}
