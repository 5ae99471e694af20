// Stand-in for Unity's RectTransform (UnityEngine): a Transform with a size; anchoredPosition is the
// local x/y (anchors and pivot at the centre); a root screen-space Canvas spans the screen.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = GetComponent<Canvas>() != null && !(parent is RectTransform) ? new Vector2(Screen.width, Screen.height) : sizeDelta;
				return new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);
			}
		}

		// Adding a RectTransform puts it in the place of the object's plain Transform (as Unity does),
		// keeping the parent, sibling order, children and local pose.
		internal RectTransform Replace(Transform old)
		{
			go = old.gameObject;
			localPosition = old.localPosition;
			localRotation = old.localRotation;
			localScale = old.localScale;
			if (old.parent != null)
			{
				int index = old.GetSiblingIndex();
				SetParent(old.parent, false);
				old.parent.children.Remove(old);
				SetSiblingIndex(index);
			}
			foreach (Transform child in old.children.ToArray()) child.SetParent(this, false);
			go.components[0] = this;
			return this;
		}
	}
}
