// Stand-in for the Unity engine's WWW and WWWForm, written from the callers in this repository: the form's
// fields are sent as a real HTTP POST (application/x-www-form-urlencoded) in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		string err, body = "";

		public WWW(string url, WWWForm form)
		{
			Task.Run(async () =>
			{
				try
				{
					using HttpResponseMessage reply = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					body = await reply.Content.ReadAsStringAsync();
					if (!reply.IsSuccessStatusCode)
						err = (int)reply.StatusCode + " " + reply.ReasonPhrase;
				}
				catch (Exception e)
				{
					err = e.Message;
				}
				done = true;
			});
		}

		// True once the reply has come or the request has failed.
		public bool isDone => done;
		// Null until done; then the transport failure or the error status, if any.
		public string error => done ? err : null;
		// The reply's body; empty until done.
		public string text => done ? body : "";
	}
}
