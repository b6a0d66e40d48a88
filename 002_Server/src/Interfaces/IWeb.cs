/*
 * Contract for HTTP calls to a server: a status check, synchronous CGI calls with optional
 * timeout, and asynchronous calls keyed by a Guid for cancelling and cleanup.
 */
using System;
using System.Net;

namespace Server.Interfaces
{
	public interface IWeb
	{
        HttpStatusCode getStatusCode(string cgi);
		string callCgi(string cgi, string parameters, int timeout);
		string callCgi(string cgi, string parameters);
		Guid callCgiAsync(string cgi, string parameters, EventHandler<DownloadStringCompletedEventArgs> CompleteEvent, EventHandler<DownloadProgressChangedEventArgs> ProgressEvent);
		void cancelCgiAsync(Guid guid);
		void CleanupAsyncCall(Guid guid);
	}
}
