/*
 * Works with a Windows file share on one server through UNC paths made of "\\" and the server
 * address followed by a path. Copy pulls a file from the share and overwrites the local target.
 * Map starts a "net use" command through the WMI Win32_Process class to attach a share directory
 * to a local drive letter. QuoteArgument wraps each piece of that command.
 */
using System;
using System.IO;
using Server.Interfaces;
using System.Diagnostics;
using System.Management;

namespace Server
{
	internal class Samba : ISamba
	{
		private string _ServerIP;

		public Samba(string ServerIP)
		{
			_ServerIP = ServerIP;
		}
		#region ISamba Members

		public void Copy(string Remotefile, string Localfile)
		{
			Trace.WriteLine("Copying Remotefile: " + _ServerIP + Remotefile + " to localfile: " + Localfile);
			// Remotefile is appended directly to the server address, so it must start with "\";
			// "\share\a.txt" on server srv reads "\\srv\share\a.txt".
			File.Copy(@"\\" + _ServerIP + Remotefile, Localfile, true);      //overwriting the local file, 
			// The copy keeps the source's attributes; clearing them stops a read-only flag from
			// blocking the next overwriting Copy.
			File.SetAttributes(Localfile, FileAttributes.Normal) ;
		}

		public void Map(string RemoteDirectory, string LocalDriveLetter, string Username, string Password)
		{
			// ProcessArguments stops before the password so it can be traced; only ProcessCommand
			// carries it.
			string ProcessArguments = "net use " + QuoteArgument(LocalDriveLetter) + " " + QuoteArgument(@"\\" + _ServerIP + @"\" + RemoteDirectory) + " /user:" + QuoteArgument(Username) + " ";
			string ProcessCommand = ProcessArguments + QuoteArgument(Password);
			Trace.WriteLine("Attempting to Map sambe directory using: " + ProcessArguments + "********");
			ManagementClass mc = new ManagementClass("Win32_Process");
			// Win32_Process.Create takes command line, current directory, startup info and an
			// output slot for the new process id, which InvokeMethod writes back into mParams[3].
			object[] mParams = new object[]
				{
					ProcessCommand,
					null,
					null,
					0		  
				};
			// The process is started and not awaited, so the returned value only reports whether
			// it was created, not whether net use succeeded.
			object MapSambaReturn = mc.InvokeMethod("Create", mParams);
			mc.Dispose();
			Trace.WriteLine("Creation of process returned: " + MapSambaReturn);
			Trace.WriteLine(string.Format("Process ID: {0}", mParams[3]));
        }

		/// <summary>
		/// Null or empty input comes back unchanged. Any other value is wrapped in double quotes,
		/// with a backslash before each embedded quote: ab"c becomes "ab\"c".
		/// </summary>
		private static string QuoteArgument(string Value)
		{
			if (string.IsNullOrEmpty(Value))
			{
				return Value;
			}
			return "\"" + Value.Replace("\"", "\\\"") + "\"";
		}

		public void Delete(string RemoteFile)
		{
			throw new Exception("not implemented yet");
		}

		public void Move(string SourceFileName, string DestinationFileName)
		{
			throw new Exception("not implemented yet");
		}

		#endregion

		#region ISync Members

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

		public void changeBaseDirectory()
		{
			throw new Exception("not implemented yet");
		}

		#endregion
	}
}
