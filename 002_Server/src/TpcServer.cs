using System;
using Server.Interfaces;
using System.Diagnostics;

namespace Server
{
	/// <summary>
	/// Exposes the FTP, web and share clients, all built for one server address.
	/// </summary>
	public class TpcServer : IServer 
	{
		private static readonly TextWriterTraceListener _consoleListener = new TextWriterTraceListener(Console.Out);

		private IFtp _ftp;
		private IWeb _web;
		private ISamba _file;

		private string _ipaddress;
		public string IpAddress
		{
			get
			{
				return _ipaddress;
			}
			set
			{
				// Setting this after construction does not update the clients already created,
				// since they keep the address they were given.
				_ipaddress = value;
			}
		}

		public IFtp Ftp
		{
			get
			{
				return _ftp;
			}
		}

		public ISamba File
		{
			get
			{
				return _file;
			}
		}

		public IWeb Web
		{
			get 
			{
				return _web;
			}
		}

		

		public TpcServer(string ip)
		{
			//add a text writer trace listener so I can see what's going on from the serivce, once
			//for all the server objects
			if (!Trace.Listeners.Contains(_consoleListener))
				Trace.Listeners.Add(_consoleListener);
			
			_ipaddress = ip;
			// FTP starts with fixed credentials; they can be changed later through Username and
			// Password.
			_ftp = new FTP(_ipaddress, "rigftpuser", "FTP_PASSWORD_PLACEHOLDER");
			_web = new Web(_ipaddress);
			_file = new Samba(_ipaddress);	
		}
	}
}
