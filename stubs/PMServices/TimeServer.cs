// Stand-in for the maker's time server (the remote parameter _GAME_TIME_SERVER_URL points at it, on this
// machine): answers every request with the current UTC time, as "yyyy-MM-dd HH:mm:ss".
using System;
using System.Net;
using System.Text;

namespace PM
{
	public static class TimeServer
	{
		// Serves at prefix (e.g. http://127.0.0.1:8791/) until the process ends; false if another program does.
		public static bool Start(string prefix)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			try { listener.Start(); }
			catch (HttpListenerException) { return false; }
			listener.BeginGetContext(Answer, listener);
			return true;
		}

		static void Answer(IAsyncResult request)
		{
			var listener = (HttpListener)request.AsyncState;
			HttpListenerContext context = listener.EndGetContext(request);
			listener.BeginGetContext(Answer, listener);
			byte[] body = Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
