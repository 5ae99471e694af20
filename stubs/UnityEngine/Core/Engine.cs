// Stand-in for Unity's player loop: a fixed-step frame clock that runs the scripts' messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines,
// Invoke and delayed Destroy. The host (and tests) drive it with Engine.Step / Engine.Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameStep = 1f / 60f;

		internal class Invocation { public MonoBehaviour owner; public string method; public float due; }
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static readonly List<Action> frameActions = new List<Action>();

		// Runs one frame of the fixed clock.
		public static void Step()
		{
			Time.Advance(FrameStep);
			Input.BeginFrame();
			// FixedUpdate runs exactly once per Step at a fixed 1/60 s here, whereas Unity runs it
			// zero or more times per frame, depending on its fixed timestep and the real frame
			// time.
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled && b.started) Send(b, "FixedUpdate");
			Physics.Simulate();
			Resume(typeof(WaitForFixedUpdate));
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled && !b.started) RunStart(b);
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled && b.started) Send(b, "Update");
			RunInvokes();
			Resume(null);
			foreach (Action a in frameActions.ToArray()) a();
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled && b.started) Send(b, "LateUpdate");
			Resume(typeof(WaitForEndOfFrame));
			ApplyDestroys();
		}

		// Runs frames for the given seconds of the fixed clock (unscaled), none after Application.Quit.
		public static void Run(float seconds)
		{
			for (int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameStep)); frames > 0 && !Application.quitRequested; frames--) Step();
		}

		static Behaviour[] Live() { return behaviours.Where(b => !b.destroyed).ToArray(); }

		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name + "/" + argCount;
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
			return methods[key] = m;
		}

		internal static object Call(object target, string name, object[] args)
		{
			MethodInfo m = Find(target.GetType(), name, args.Length);
			if (m == null) return null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static void Send(Behaviour b, string message, params object[] args)
		{
			object result = Call(b, message, args);
			// Any message that returns an IEnumerator is started as a coroutine here, Update
			// included, whereas Unity does this only for Start and some event messages and rejects
			// Update as a coroutine.
			if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, null);
		}

		static void RunStart(Behaviour b)
		{
			b.started = true;
			Send(b, "Start");
		}

		internal static void AwakeAndEnable(Component c)
		{
			if (c is Behaviour b)
			{
				if (!behaviours.Contains(b)) behaviours.Add(b);
				if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
				if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
			}
		}

		// An object (and its children) became active in the hierarchy: Awake then OnEnable.
		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.GetComponentsInChildren(typeof(Component), false).ToArray()) AwakeAndEnable(c);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in AllInTree(go).ToArray())
				if (c is Behaviour b && b.awoken && b.enabled)
				{
					Send(b, "OnDisable");
					if (b is MonoBehaviour mb) StopCoroutines(x => x.owner == mb);
				}
		}

		static IEnumerable<Component> AllInTree(GameObject go)
		{
			foreach (Component c in go.components) yield return c;
			foreach (Transform child in go.transform.children.ToArray())
				foreach (Component c in AllInTree(child.gameObject)) yield return c;
		}

		internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		static void ApplyDestroys()
		{
			foreach (var pair in pendingDestroys.ToArray())
				if (pair.Value <= Time.time)
				{
					pendingDestroys.Remove(pair);
					DestroyNow(pair.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				Component[] tree = AllInTree(go).ToArray();
				foreach (Component c in tree) Destroyed(c);
				foreach (Transform t in tree.OfType<Transform>()) { t.gameObject.destroyed = true; GameObject.all.Remove(t.gameObject); }
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			}
			else if (obj is Component c)
			{
				if (c is Behaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
				Destroyed(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void Destroyed(Component c)
		{
			if (c is MonoBehaviour mb) { StopCoroutines(x => x.owner == mb); invokes.RemoveAll(i => i.owner == mb); }
			if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
			c.destroyed = true;
			behaviours.Remove(c as Behaviour);
		}

		// Coroutines: run at once to their first yield, then resumed by the frame loop.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			var co = new Coroutine { owner = owner, methodName = methodName };
			co.stack.Push(routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(Predicate<Coroutine> which)
		{
			foreach (Coroutine co in coroutines.Where(c => which(c)).ToArray()) { co.done = true; coroutines.Remove(co); }
		}

		static void Resume(Type phase)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.Ready(phase)) Advance(co);
		}

		static void Advance(Coroutine co)
		{
			co.wait = null;
			while (co.stack.Count > 0 && !co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); break; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
				co.Wait(y);
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time });
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.due > Time.time || !invokes.Contains(i)) continue;
				invokes.Remove(i);
				if (i.owner) Call(i.owner, i.method, new object[0]);
			}
		}

		// Forgets every object, script, coroutine and scene: a new start of the program (tests use it).
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray()) go.destroyed = true;
			GameObject.all.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroys.Clear();
			frameActions.Clear();
			Time.Reset();
			Input.Reset();
			SceneManagement.SceneManager.Reset();
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;
		float resumeAt;

		internal void Wait(object y)
		{
			wait = y;
			if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
			else if (y is WaitForSecondsRealtime r) resumeAt = Time.realtimeSinceStartup + r.seconds;
		}

		internal bool Ready(Type phase)
		{
			if (wait is WaitForFixedUpdate || wait is WaitForEndOfFrame) return wait.GetType() == phase;
			if (phase != null) return false;
			if (wait is WaitForSeconds) return Time.time >= resumeAt;
			if (wait is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= resumeAt;
			if (wait is AsyncOperation op) return op.isDone;
			if (wait is Coroutine other) return other.done;
			if (wait is CustomYieldInstruction custom) return !custom.keepWaiting;
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
		/// <summary>
		/// keepWaiting is always false here, unlike Unity, where it stays true until the time has
		/// passed. Coroutine.Ready times this wait through resumeAt instead, so code that reads
		/// keepWaiting or MoveNext itself sees no wait.
		/// </summary>
		public override bool keepWaiting { get { return false; } }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// progress is only ever 0 or 1 here, whereas Unity reports values in between while the
		/// operation runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}
