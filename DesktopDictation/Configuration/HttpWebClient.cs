/*
 * WebClient that applies a per-request timeout and can turn GET requests into HEAD requests, so
 * only response headers are fetched.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Configuration
{
	[DesignerCategory("Code")]
	public class HttpWebClient : WebClient
	{
		/// <summary>
		/// Milliseconds, as WebRequest.Timeout expects: 10000 is ten seconds.
		/// </summary>
		private int _timeout = 10000;
		public int Timeout { get { return _timeout; } set { _timeout = value; } }
		public bool HeadOnly { get; set; }

		protected override WebRequest GetWebRequest(Uri uri)
		{
			var webRequest = base.GetWebRequest(uri);
			if (webRequest == null)
			{
				return null;
			}
			webRequest.Timeout = Timeout;
			if (HeadOnly && webRequest.Method == "GET")
			{
				webRequest.Method = "HEAD";
			}
			return webRequest;
		}
	}
}
