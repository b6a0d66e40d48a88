using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Server.Interfaces;
using System.Diagnostics;
using System.Collections.Specialized;
using Server.Well;

namespace Server
{
	/// <summary>
	/// Tracks each background call by a Guid across three maps: its WebClient, its completion
	/// handler and its progress handler.
	/// </summary>
	internal class Web : IWeb
	{
		private string _ServerIP;

		private ListDictionary _ProgressEventHandlers;
		private ListDictionary _CompleteEventHandlers;
		private ListDictionary _AsyncWebCalls;

		public Web(string ServerIP) 
		{
			_ServerIP = ServerIP;
			_ProgressEventHandlers = new ListDictionary();
			_CompleteEventHandlers = new ListDictionary();
			_AsyncWebCalls = new ListDictionary();
		}

		/// <summary>
		/// Sends a HEAD request, so only the status comes back. GetResponse throws WebException for
		/// error statuses.
		/// </summary>
		public HttpStatusCode getStatusCode(string Path) 
		{
			Trace.WriteLine("Trying to get the HttpStatusCode from call: " + Path );
			string url = buildHttpString(Path, "");
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "HEAD";
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				return response.StatusCode;
		}

		public string callCgi(string Cgi, string Parameters) 
		{
			// Uses a 5000 ms timeout.
			return callCgi(Cgi, Parameters, 5000);
		}

		public string callCgi(string Cgi, string Parameters, int Timeout ) 
		{
			string uri = buildHttpString(Cgi, Parameters);
			Trace.WriteLine("Calling CGI: " + uri);
			return getData(uri, Timeout);
		}

		/// <summary>
		/// The handlers and the WebClient are registered before the download starts, so a fast
		/// callback finds them and its cleanup removes them all.
		/// </summary>
		public Guid callCgiAsync(string CGI, string Parameters, EventHandler<DownloadStringCompletedEventArgs> CompleteEvent, EventHandler<DownloadProgressChangedEventArgs> ProgressEvent)
		{
			Guid guid = addEvents(CompleteEvent, ProgressEvent);
			Uri uri = buildHttpURI(CGI, Parameters);

			//setup the web client
			WebClient wc = new WebClient();

			//Add the callbak method to fire off events for the callee
			wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
			wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);

			//Keep track of WebClient so it can be cancelled if necessary from client.
			Trace.WriteLine("Adding WebClient to ListDictionary with GUID: " + guid);
			// ListDictionary.Add throws on a duplicate key; NewGuid makes a clash practically
			// impossible.
			lock (_AsyncWebCalls)
				_AsyncWebCalls.Add(guid, wc);

			//Make async call to download string, guid as object passed to wc for arguments
			wc.DownloadStringAsync(uri, guid);

			//give back the guid
			return guid;
		}

		/// <summary>
		/// An unknown or already cleaned-up guid is ignored.
		/// </summary>
		public void cancelCgiAsync(Guid guid)
		{
			//Need to traverse the ListDictionary to cancel the right WebCall.
			lock (_AsyncWebCalls)
			{
				foreach (Guid g in _AsyncWebCalls.Keys)
				{
					if (g == guid && _AsyncWebCalls[g] != null)
					{
						Trace.WriteLine("Cancelling Async webclient with guid: " + g);

						//cancel the async web request
						WebClient wc = (WebClient)_AsyncWebCalls[g];
						// CancelAsync still raises DownloadStringCompleted, with Cancelled set, on
						// the completion path.
						wc.CancelAsync();

						//Remove the guid id and all the references to events from the webcall
						CleanupAsyncCall(guid);
						// Cleanup removes the entry from the collection being enumerated, so the
						// loop must stop here.
						break;
					}
				}
			}
		}

		/*Method to clean up all references to the guid.  called when a call is canceled or completed so 
		 * this isn't causing a memory leak that will bite me later.*/
		public void CleanupAsyncCall(Guid guid)
		{
			Trace.WriteLine("Removing all Events and WebClients for Guid: " + guid);
			lock (_ProgressEventHandlers)
				_ProgressEventHandlers.Remove(guid);
			lock (_CompleteEventHandlers)
				_CompleteEventHandlers.Remove(guid);
			lock (_AsyncWebCalls)
				_AsyncWebCalls.Remove(guid);
		}

		private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			//traverse dictionary to find the guid that matches the download progress and bubble up the event.
			lock (_ProgressEventHandlers)
			{
				foreach (Guid g in _ProgressEventHandlers.Keys)
				{
					// The UserState is the guid passed to DownloadStringAsync.
					if (g == (Guid)(e.UserState) && _ProgressEventHandlers[g] != null)
					{
						Trace.WriteLine("Firing Progress Event for guid " + e.UserState.ToString());
						EventHandler<DownloadProgressChangedEventArgs> evt = (EventHandler<DownloadProgressChangedEventArgs>)_ProgressEventHandlers[g];
						evt(sender, e);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Completion is forwarded to the caller's handler first and cleaned up afterwards, so the
		/// handler still finds its entries. Cleanup runs whether or not a handler was found.
		/// </summary>
		private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			//traverse dictionary to find the event for the guid and bubble the event up
			lock (_CompleteEventHandlers)
			{
				foreach (Guid g in _CompleteEventHandlers.Keys)
				{
					if (g == (Guid)e.UserState && _CompleteEventHandlers[g] != null) 
					{
						Trace.WriteLine("Firing Complete Event for guid " + e.UserState.ToString());
						EventHandler<DownloadStringCompletedEventArgs> evt = (EventHandler<DownloadStringCompletedEventArgs>)_CompleteEventHandlers[g];
						evt(sender, e);
						break;
					}
				}
			}

			//Clean up requested method
			CleanupAsyncCall(((Guid)e.UserState));
		}

		/// <summary>
		/// Both handlers are stored under one new guid, and that guid is also the key for the
		/// WebClient.
		/// </summary>
		private Guid addEvents(EventHandler<DownloadStringCompletedEventArgs> CompleteEvent, EventHandler<DownloadProgressChangedEventArgs> ProgressEvent) 
		{
			//generate a unique id
			Guid guid = System.Guid.NewGuid();

			//enqueue the event handlers
			lock (_CompleteEventHandlers)
				_CompleteEventHandlers.Add(guid, CompleteEvent);
			lock (_ProgressEventHandlers)
				_ProgressEventHandlers.Add(guid, ProgressEvent);
			Trace.WriteLine("Added Complete and Progress Events into ListDictionaries for GUID: " + guid);

			//return the guid to be handed to the caller to cancel async call if desired			
			return guid;
		}
		
		/// <summary>
		/// Timeout only bounds getting the response; ReadToEnd is not bounded by it. The reader is
		/// not disposed, and closing the response, even when reading fails, closes the stream.
		/// </summary>
		private string getData(string uri, int timeout)
		{
			Trace.WriteLine("Attempting to call: " + uri + " with Timeout=" + timeout);
			string data = "";
			WebRequest HttpReq = WebRequest.Create(uri);
			HttpReq.Timeout = timeout;
			HttpWebResponse response = (HttpWebResponse)HttpReq.GetResponse();
			try
			{
				Trace.WriteLine(response.StatusCode + "  " + response.StatusDescription);
			
				//an exception if the web request timed out should be thrown, 
				//but the web request only times out in determining the stream
				Stream rstream = response.GetResponseStream();  
				StreamReader Reader = new StreamReader(rstream);
				data = Reader.ReadToEnd();
			}
			finally
			{
				response.Close();
			}
			return data;
		}

		private Uri buildHttpURI(string CGI, string Parameters) 
		{
			// Always plain HTTP on port 80. CGI becomes the path and Parameters the query.
			UriBuilder UriBuilder = new UriBuilder("http", _ServerIP, 80, CGI, Parameters);
			return UriBuilder.Uri;
		}

		private string buildHttpString(string CGI, string Parameters)
		{
			Uri uri = buildHttpURI(CGI, Parameters);
			return uri.ToString();
		}
	}		
}
