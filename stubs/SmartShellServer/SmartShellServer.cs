// Stand-in for SmartShell's update web server, which is not part of this project: a small
// HttpListener program that answers SmartShellService.asmx's RetrieveAssembliesInfo for the
// files of one folder and serves those files.
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using SmartShellSupport;

namespace SmartShellServer
{
	/// <summary>
	/// Usage: SmartShellServer prefix folder startAssemblyName [minimumSmartShellVersion setupFileDownloadLocation]
	/// </summary>
	public abstract class SmartShellServer
	{
		private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string ServiceNamespace = "http://tempuri.org/";

		static void Main( string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( args[0]);
			listener.Start();
			Console.WriteLine( "SmartShellServer: publishing " + args[1] + " at " + args[0]);
			while ( true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					if ( context.Request.HttpMethod == "POST")
						AnswerRetrieveAssembliesInfo( context, args);
					else
					{
						byte[] content = File.ReadAllBytes( Path.Combine( args[1], Path.GetFileName( context.Request.Url.LocalPath)));
						context.Response.OutputStream.Write( content, 0, content.Length);
					}
				}
				catch ( Exception ex)
				{
					Console.WriteLine( "SmartShellServer: " + ex.Message);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		/// <summary>
		/// Writes the SOAP answer: the published files, the start assembly name and, for a client older
		/// than the minimum version, the setup download location
		/// </summary>
		private static void AnswerRetrieveAssembliesInfo( HttpListenerContext context, string[] args)
		{
			XmlDocument request = new XmlDocument();
			request.Load( context.Request.InputStream);
			string smartShellVersion = request.GetElementsByTagName( "smartShellVersion", ServiceNamespace)[0].InnerText;

			SmartFileUpdater[] updaters = null;
			if ( Directory.Exists( args[1]))
			{
				SmartFileVersionInfo[] infos = SmartFileVersionInfo.GetDirectoryFilesInfo( args[1]);
				updaters = new SmartFileUpdater[ infos.Length];
				for ( int i=0; i<infos.Length ; i++ )
				{
					updaters[i] = new SmartFileUpdater();
					updaters[i].FileInfo = infos[i];
					updaters[i].DownloadUrl = new Uri( context.Request.Url, Uri.EscapeDataString( infos[i].FileName)).ToString();
				}
			}

			context.Response.ContentType = "text/xml; charset=utf-8";
			XmlWriter writer = XmlWriter.Create( context.Response.OutputStream);
			writer.WriteStartElement( "soap", "Envelope", SoapNamespace);
			writer.WriteStartElement( "soap", "Body", SoapNamespace);
			writer.WriteStartElement( "RetrieveAssembliesInfoResponse", ServiceNamespace);
			if ( updaters != null)
				new XmlSerializer( typeof( SmartFileUpdater[]), null, null, new XmlRootAttribute( "RetrieveAssembliesInfoResult"), ServiceNamespace).Serialize( writer, updaters);
			if ( args.Length > 4 && new Version( smartShellVersion) < new Version( args[3]))
				writer.WriteElementString( "setupFileDownloadLocation", ServiceNamespace, args[4]);
			writer.WriteElementString( "startAssemblyName", ServiceNamespace, args[2]);
			writer.WriteEndDocument();
			writer.Close();
		}
	}
}
