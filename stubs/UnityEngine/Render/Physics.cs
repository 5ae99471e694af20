// Stand-in for Unity's Collider, BoxCollider and Physics (UnityEngine): colliders as
// world-space boxes (their bounds); rays against those boxes; each frame OnTriggerEnter(Collider) to the
// scripts of both objects when two colliders' boxes begin to overlap and at least one is a trigger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		internal static readonly List<Collider> all = new List<Collider>();

		internal Collider() { all.Add(this); }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The box in the object's own space; the world box holds it as the transform turns and scales it.
		internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		public Bounds bounds
		{
			get
			{
				Bounds box = LocalBox;
				Vector3 half = Vector3.Scale(box.size * 0.5f, transform.lossyScale);
				Vector3 ax = transform.rotation * new Vector3(half.x, 0f, 0f);
				Vector3 ay = transform.rotation * new Vector3(0f, half.y, 0f);
				Vector3 az = transform.rotation * new Vector3(0f, 0f, half.z);
				var extents = new Vector3(
					Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
					Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
					Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
				return new Bounds(transform.TransformPoint(box.center), extents * 2f);
			}
		}

		internal bool Live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBox { get { return new Bounds(center, size); } }
	}

	public static class Physics
	{
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static Collider[] Live()
		{
			Collider.all.RemoveAll(c => c.destroyed || c.gameObject == null || c.gameObject.destroyed);
			return Collider.all.Where(c => c.Live).ToArray();
		}

		/// <summary>
		/// A rotated box is hit on its axis-aligned bounds, unlike Unity, which tests the turned
		/// box itself.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = RaycastAll(ray, maxDistance, layerMask).FirstOrDefault();
			return hitInfo.collider != null;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}

		// The hits nearest first; as Unity, a ray that starts inside a collider does not hit it.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				bool miss = false;
				for (int axis = 0; axis < 3 && !miss; axis++)
				{
					float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis);
					float lo = Axis(b.center, axis) - Axis(b.size, axis) * 0.5f, hi = lo + Axis(b.size, axis);
					if (d == 0f) { miss = o < lo || o > hi; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
					miss = near > far;
				}
				if (miss || near < 0f || near > maxDistance) continue;
				hits.Add(new RaycastHit { collider = c, distance = near });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		static bool Overlap(Bounds a, Bounds b)
		{
			for (int axis = 0; axis < 3; axis++)
				if (Math.Abs(Axis(a.center, axis) - Axis(b.center, axis)) * 2f >= Axis(a.size, axis) + Axis(b.size, axis)) return false;
			return true;
		}

		// Run by the frame loop after FixedUpdate: trigger enter between colliders that began to overlap.
		// Colliders are swept in order of their boxes' left edges, so only neighbours along x are compared.
		internal static void Simulate()
		{
			// Only the enter message is sent here; Unity also sends OnTriggerStay and
			// OnTriggerExit.
			var boxes = Live().Select(c => (collider: c, box: c.bounds)).OrderBy(p => p.box.center.x - p.box.size.x * 0.5f).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			var entered = new List<(Collider, Collider)>();
			for (int i = 0; i < boxes.Length; i++)
			{
				float right = boxes[i].box.center.x + boxes[i].box.size.x * 0.5f;
				for (int j = i + 1; j < boxes.Length && boxes[j].box.center.x - boxes[j].box.size.x * 0.5f < right; j++)
				{
					Collider a = boxes[i].collider, b = boxes[j].collider;
					// Unity also needs a Rigidbody on one of the two objects; this stub does not.
					if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(boxes[i].box, boxes[j].box)) continue;
					var pair = a.id < b.id ? (a, b) : (b, a);
					now.Add(pair);
					if (!touching.Contains(pair)) entered.Add(pair);
				}
			}
			touching = now;
			foreach (var (a, b) in entered.OrderBy(p => p.Item1.id).ThenBy(p => p.Item2.id))
			{
				SendTrigger(a, b);
				SendTrigger(b, a);
			}
		}

		// As Unity, disabled scripts get the message too.
		static void SendTrigger(Collider self, Collider other)
		{
			if (!self.gameObject.activeInHierarchy) return;
			foreach (MonoBehaviour mb in self.gameObject.GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnTriggerEnter", other);
		}
	}
}
