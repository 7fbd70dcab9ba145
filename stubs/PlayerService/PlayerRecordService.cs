// Stands in for the game's player-record web service (where phpLogin.URL_playerUpdate posts): an HTTP
// listener on this machine that keeps each login's nickname and honour points.
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace PlayerService
{
	public class PlayerRecordService
	{
		/// <summary>The port it listens on unless given another; phpLogin.URL_playerUpdate's default uses it.</summary>
		public const int DefaultPort = 8790;

		public readonly int port;

		/// <summary>login -> the nickname and honour points last saved for it.</summary>
		public readonly ConcurrentDictionary<string, (string nickname, int honorPoints)> records = new ConcurrentDictionary<string, (string, int)>();

		HttpListener listener;

		public PlayerRecordService(int port = DefaultPort)
		{
			this.port = port;
		}

		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			HttpListener l = listener;
			Task.Run(() => Serve(l));
		}

		public void Stop()
		{
			listener.Close();
		}

		async Task Serve(HttpListener l)
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = await l.GetContextAsync(); }
				catch { return; }		// stopped
				Answer(context);
			}
		}

		// A form with a hash and a login stores that login's nickname and honour points and answers
		// with them; anything else answers "dberror".
		void Answer(HttpListenerContext context)
		{
			var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			string login = form["login"], nickname = form["nickname"] ?? "";
			int honorPoints = 0;
			string reply = "dberror";
			if (!string.IsNullOrEmpty(form["hash"]) && !string.IsNullOrEmpty(login) && (form["honorPoints"] == null || int.TryParse(form["honorPoints"], out honorPoints)))
			{
				records[login] = (nickname, honorPoints);
				reply = "nickname=" + HttpUtility.UrlEncode(nickname) + "&honorPoints=" + honorPoints;
			}
			byte[] body = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
