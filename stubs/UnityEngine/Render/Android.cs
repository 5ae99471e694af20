// Stand-in for Unity's AndroidJavaObject and AndroidJavaClass (UnityEngine): Java calls made only on
// Android; this is not Android, so there is no Java side and a call does nothing.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		protected AndroidJavaObject() { }

		public void Call(string methodName, params object[] args) { }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
	}
}
