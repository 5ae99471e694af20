// Stand-in for Unity's WWW download: file:// URLs and paths are read from disk, http(s) URLs are
// fetched in the background; a coroutine that yields it waits until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<string> download;

		public WWW(string url)
		{
			download = url.StartsWith("http://") || url.StartsWith("https://")
				? client.GetStringAsync(url)
				: Read(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
		}

		/// <summary>
		/// Local files are read at once here; Unity reads them asynchronously.
		/// </summary>
		static Task<string> Read(string path)
		{
			try { return Task.FromResult(File.ReadAllText(path)); }
			catch (Exception e) { return Task.FromException<string>(e); }
		}

		public override bool keepWaiting { get { return !download.IsCompleted; } }
		public string text { get { return download.IsCompletedSuccessfully ? download.Result : ""; } }
		public string error { get { return download.IsFaulted ? download.Exception.InnerException.Message : null; } }
		// a managed download holds nothing native
		public void Dispose() { }
	}
}
