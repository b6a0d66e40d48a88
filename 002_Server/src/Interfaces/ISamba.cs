/*
 * Contract for file-share access on a server: copy, delete and move files, and map a remote
 * directory to a local drive letter with credentials.
 */
namespace Server.Interfaces
{
	public interface ISamba
	{
		void Copy(string RemoteFile, string LocalFile);
		void Delete(string RemoteFile);
		void Move(string SourceFileName, string DestinationFileName);
		void RenameRemoteFile();
		void DuplicateRemoteFile();
		void RemoteCopy();
		void changeBaseDirectory();
		void Map(string RemoteDirectory, string LocalDriveLetter, string Username, string Password);
	}
}
