/*
 * Contract for an FTP client: settable credentials, download and upload by remote path, an upload
 * that can target the server root, and directory and file operations.
 */
namespace Server.Interfaces
{
	public interface IFtp
	{
		string Username
		{
			get;
			set;
		}
		string Password
		{
			get;
			set;
		}
		void GetFile(string RemoteFile, string LocalFile);
		void SendFile(string LocalFile, string RemoteFile);
		void SendFile(string LocalFile, string RemoteFile, bool UseAbsolutePath);
		void ListDirectory();
		void MakeDirectory(string RemoteDirectory);
		void RemoveDirectory(string RemoteDirectory);
		void DeleteFile(string RemoteFile);
		void RenameRemoteFile();
		void DuplicateRemoteFile();
		void RemoteCopy();
	}
}
