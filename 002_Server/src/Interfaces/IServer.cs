/*
 * Bundles a server's address with its FTP, file-share and HTTP clients.
 */
namespace Server.Interfaces
{
	public interface IServer
	{
		string IpAddress
		{
			get;
			set;
		}
		IFtp Ftp
		{
			get;
		}
		ISamba File
		{
			get;
		}
		IWeb Web
		{
			get;
		}
	}
}
