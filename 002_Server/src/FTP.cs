using System;
using System.Net;
using Server.Interfaces;
using System.IO;
using System.Diagnostics;

namespace Server
{
	internal class FTP : IFtp
	{
		private string _ServerAddress;
		private string _Username;
		private string _Password;
		/// <summary>
		/// Upper bound in bytes for each read in both copy loops; a read may return fewer bytes.
		/// </summary>
		private int _bufferSize = 2048;

		internal FTP(string ServerAddress, string Username, string Password) 
		{		
			_ServerAddress = ServerAddress;
			_Username = Username;
			_Password = Password;
		}

		#region IFTP Members

		/// <summary>
		/// The setters replace the values CreateFtpRequest uses, so new credentials take effect
		/// from the next transfer onward.
		/// </summary>
		public string Username
		{
			get
			{
				return _Username;
			}
			set
			{
				_Username = value;
			}
		}

		public string Password
		{
			get
			{
				return _Password;
			}
			set
			{
				_Password = value;
			}
		}

		/// <summary>
		/// RemoteFile is appended straight after the server address, so it needs its own leading
		/// slash, as in "/dir/a.bin".
		/// </summary>
		public void GetFile(string RemoteFile, string LocalFile)
		{
			Trace.WriteLine("Getting RemoteFile: " + RemoteFile + "and saving it to: " + LocalFile);

			FtpWebRequest rq = CreateFtpRequest(WebRequestMethods.Ftp.DownloadFile, RemoteFile );
			// FileMode.Create truncates any existing local file. It is opened once the server has
			// answered, so a missing remote file leaves the local copy as it was.
			using (FtpWebResponse rp = (FtpWebResponse)rq.GetResponse()) 
			{
				using (FileStream fs = new FileStream(LocalFile, FileMode.Create)) 
				{
					using (System.IO.Stream stream = rp.GetResponseStream())
					{
						int byteCount;
						byte[] buffer = new byte[_bufferSize];
						byteCount = stream.Read(buffer, 0, _bufferSize);
						// Read returns 0 only at end of stream, which ends the loop; a short read
						// writes just byteCount bytes.
						while (byteCount > 0)
						{
							fs.Write(buffer, 0, byteCount);
							byteCount = stream.Read(buffer, 0, _bufferSize);
						}
					}
				}
			}			
			// Clears attributes such as read-only on the downloaded file so later writes or
			// deletes of it are not blocked.
			File.SetAttributes(LocalFile, FileAttributes.Normal);
		}

		#endregion

		#region ISync Members

		public void SendFile(string LocalFile, string RemoteFile)
		{
			Trace.WriteLine("Sending LocalFile: " + LocalFile + " to remoteFile: " + RemoteFile);
			
			FileInfo fileInfo = new FileInfo(LocalFile);
			FtpWebRequest req = CreateFtpRequest(WebRequestMethods.Ftp.UploadFile, RemoteFile );

			// The length is taken from the file as it is now, and the server is told to expect
			// exactly that many bytes.
			req.ContentLength = fileInfo.Length;

			Trace.WriteLine("Request URI = " + req.RequestUri);
	
			byte[] buffer = new byte[_bufferSize];
			int bytesRead;

			using (FileStream fs = fileInfo.OpenRead()) 
			{ 
				using (System.IO.Stream stream = req.GetRequestStream()) 
				{ 
					bytesRead = fs.Read(buffer, 0, _bufferSize); 

					// Same chunked loop as GetFile, reversed: file to request stream until the
					// file read returns 0.
					while (bytesRead != 0) 
					{ 
						stream.Write(buffer, 0, bytesRead); 
						bytesRead = fs.Read(buffer, 0, _bufferSize); 
					} 
				} 
			} 
		}

		/// <summary>
		/// With UseAbsolutePath, a leading "/" becomes "/%2f", which FtpWebRequest takes as a path
		/// from the server root rather than the login directory: "/data/x.bin" becomes
		/// "/%2fdata/x.bin". Paths without a leading slash, or calls with the flag off, pass
		/// through unchanged.
		/// </summary>
		public void SendFile(string LocalFile, string RemoteFile, bool UseAbsolutePath)
		{
			if (UseAbsolutePath)
			{
				if (RemoteFile.StartsWith("/"))
				{
					RemoteFile = "/%2f" + RemoteFile.Substring(1, RemoteFile.Length - 1);
				}
			}
			SendFile(LocalFile, RemoteFile);
		}

		#endregion
		
		      
		private FtpWebRequest CreateFtpRequest(string Method, string RemoteFile) 
		{
			// No separator is added between address and path, so the result is only a valid URI
			// when RemoteFile starts with "/".
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _ServerAddress + RemoteFile));
			request.Credentials = new NetworkCredential(_Username, _Password);		
			// KeepAlive lets later requests reuse the control connection; UseBinary sends bytes
			// without line-ending conversion.
			request.KeepAlive = true;
			request.UseBinary = true;
			request.UsePassive = true;	//The Windows FTP service only support passive FTP... since we are connecting
													//to Windows ftp service, this needs to be set to true
			request.Method = Method;
			return request;
		}
		
		public void ListDirectory()
		{
			throw new Exception("Not Implemented yet");
		}

		public void MakeDirectory(string RemoteDirectory)
		{
			throw new Exception("Not Implemented yet");
		}

		public void RemoveDirectory(string RemoteDirectory)
		{
			throw new Exception("Not Implemented yet");
		}

		public void DeleteFile(string RemoteFile)
		{
			throw new Exception("Not Implemented yet");
		}

		public void RenameRemoteFile()
		{
			throw new Exception("not implemented yet");
		}
		public void DuplicateRemoteFile()
		{
			throw new Exception("not implemented yet");
		}

		public void RemoteCopy()
		{
			throw new Exception("not implemented yet");
		}
	}
}
