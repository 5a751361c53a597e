// Stand-in for Unity's engine: WWW / WWWForm, a real HTTP POST on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}

	public class WWW : CustomYieldInstruction
	{
		volatile bool done;
		string body = "", err;

		public WWW(string url, WWWForm form)
		{
			var data = Encoding.UTF8.GetBytes(string.Join("&", form.fields.Select(f => EscapeURL(f.Key) + "=" + EscapeURL(f.Value)).ToArray()));
			new Thread(() =>
			{
				try
				{
					var q = (HttpWebRequest)WebRequest.Create(url);
					q.Method = "POST";
					q.ContentType = "application/x-www-form-urlencoded";
					q.Proxy = null;
					using (var s = q.GetRequestStream()) s.Write(data, 0, data.Length);
					using (var r = q.GetResponse()) body = Read(r);
				}
				catch (WebException e) when (e.Response is HttpWebResponse)
				{
					var r = (HttpWebResponse)e.Response;
					body = Read(r);
					err = (int)r.StatusCode + " " + r.StatusDescription;
				}
				catch (Exception e) { err = e.Message; }
				done = true;
			}) { IsBackground = true }.Start();
		}
		static string Read(WebResponse r)
		{
			using (var s = new StreamReader(r.GetResponseStream())) return s.ReadToEnd();
		}

		public bool isDone => done;
		public string text => body;
		public string error => err;
		public override bool keepWaiting => !done;
		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
	}
}

namespace UnityEngine.Networking
{
	// The project only imports this namespace.
	internal static class NetworkingNamespace { }
}
