// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events): runtime listeners plus the
// persistent calls a scene file holds (a target and a method name, called by name).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		[Serializable]
		class PersistentCall { public Object target; public string methodName; public object argument; }

		List<PersistentCall> persistent = new List<PersistentCall>();
		[NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }

		public int GetPersistentEventCount() { return persistent.Count; }
		public Object GetPersistentTarget(int index) { return persistent[index].target; }

		// The host's scene builder: a call the scene file would hold (with the inspector's argument, if any).
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			persistent.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
		}

		public void Invoke()
		{
			foreach (PersistentCall call in persistent.ToArray())
				if (call.target) Engine.Call(call.target, call.methodName, call.argument == null ? new object[0] : new[] { call.argument });
			foreach (UnityAction listener in listeners.ToArray()) listener();
		}
	}
}
