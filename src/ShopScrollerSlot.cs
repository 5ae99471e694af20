/*
 * Sets up one shop slot for a cosmetic item. It builds a rarity-colored background quad and a
 * scaled copy of the item's prefab as a preview. While the item is locked, it also builds a ring
 * of part icons with a spoke cover that shows how many parts are collected. Initialize must run
 * first: it resolves Index from the shop, builds the background and icon objects, places the
 * preview, then fills the icons in. UpdatePartIcons can be called again when part counts change,
 * and it tears the icons down once the item unlocks. SetFocus spins or resets the preview, and
 * both materials are fetched from Shop.Instance once and shared by all slots.
 */
using UnityEngine;

public class ShopScrollerSlot : MonoBehaviour
{
    /// <summary>
    /// Used as the slot's unit size: the background scale, part icons at 0.8 times it (1.6), the
    /// cover at 0.4 times it (0.8), and a dummy's height and depth.
    /// </summary>
    public const float SpaceBetweenSlots = 2;

    private static Material _sharedUnlitMaterial;
    private static Material _sharedPartMaterial;

    /// <summary>
    /// Local z offsets for part icons: collected parts sit at 2 and missing ones at -2, while the
    /// cover sits at -2.05 and the background at 2.2.
    /// </summary>
    private const float UnlockedPartDepth = 2;
    private const float LockedPartDepth = -2;

    private GameObject previewObject;

    private CosmeticItem item;
    /// <summary>
    /// World rotation of the preview captured at the end of Initialize; SetFocus(false) tweens back
    /// to it.
    /// </summary>
    private Vector3 baseEulerRotation;

    /// <summary>
    /// Stays null until an unlocked item is first focused, so unfocusing before that does nothing.
    /// </summary>
    private LTDescr rotationHandle;

    private MeshFilter[] partMeshes;
    private MeshFilter coverMesh;

    /// <summary>
    /// Shop index of the ball or hat with this item's id; -1 for dummy slots.
    /// </summary>
    public int Index { get; private set; }

    public CosmeticItem Item
    {
        get
        {
            return item;
        }
    }

    /// <summary>
    /// Lazily cached from the shop the first time any slot asks; while the shop's field is null the
    /// lookup repeats on each access.
    /// </summary>
    private static Material SharedPartMaterial
    {
        get
        {
            if (_sharedPartMaterial == null)
            {
                _sharedPartMaterial = Shop.Instance.previewPartMaterial;
            }
            return _sharedPartMaterial;
        }
    }

    private static Material SharedUnlitMaterial
    {
        get
        {
            if (_sharedUnlitMaterial == null)
            {
                _sharedUnlitMaterial = Shop.Instance.previewUnlitMaterial;
            }
            return _sharedUnlitMaterial;
        }
    }

    /// <summary>
    /// Order matters: PreparePartIcons must create partMeshes before UpdatePartIcons indexes it.
    /// Item types other than Ball and Hat throw before any child object is created.
    /// </summary>
    public void Initialize(CosmeticItem slotItem)
    {
        item = slotItem;
        switch (slotItem.itemType)
        {
            case CosmeticItem.ItemType.Ball:
                Index = Shop.Instance.GetBallIndexFromId(item.id);
                break;
            case CosmeticItem.ItemType.Hat:
                Index = Shop.Instance.GetHatIndexFromId(item.id);
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        SetBackground();

        PreparePartIcons();

        previewObject = Instantiate(slotItem.prefab, transform);
        Utils.SetLayerRecursive(previewObject.transform, gameObject.layer);
        ScaleAndPlaceItem();
        UpdatePartIcons();
        baseEulerRotation = previewObject.transform.eulerAngles;
    }

    public void InitializeAsDummy(CosmeticItem.Rarity rarity, float width)
    {
        // A dummy only gets a stretched background of width by 2 by 2; item stays unset and no
        // preview or part icons are made.
        Index = -1;
        MeshFilter bgMeshFilter = transform.Find("bg").GetComponent<MeshFilter>();
        bgMeshFilter.transform.localScale = new Vector3(width, SpaceBetweenSlots, SpaceBetweenSlots);
        bgMeshFilter.sharedMesh = ShopSlotMeshBuilder.GetSlotBase(rarity);
    }

    /// <summary>
    /// Scales the preview so its largest mesh extent becomes 1, using only the first MeshFilter
    /// found in its children; with none, the preview keeps its prefab scale. Example: bounds size
    /// (2, 4, 1) gives factor 0.25.
    /// </summary>
    private void ScaleAndPlaceItem()
    {
        MeshFilter meshFilter = previewObject.GetComponentInChildren<MeshFilter>();
        if (meshFilter == null)
        {
            return;
        }
        Bounds bounds = meshFilter.sharedMesh.bounds;

        Vector3 size = bounds.size;
        float scaleFactor = 1 / Mathf.Max(Mathf.Max(size.x, size.y), size.z);
        previewObject.transform.localScale = Vector3.one * scaleFactor;
        // Moves the preview along its own down axis by the scaled mesh center z, e.g. center z 0.4
        // with factor 0.25 moves it by 0.1.
        previewObject.transform.Translate(Vector3.down * bounds.center.z * scaleFactor);
    }

    /// <summary>
    /// Unlocked items get nothing and partMeshes stays null. Otherwise one icon per needed part is
    /// created at the same spot and rotated about z so their wedges form a ring; zero needed parts
    /// leaves an empty array.
    /// </summary>
    private void PreparePartIcons()
    {
        if (item.IsUnlocked)
        {
            return;
        }

        int neededParts = item.NeededParts;
        partMeshes = new MeshFilter[neededParts];

        Transform partsTransform = new GameObject("Parts").transform;
        partsTransform.parent = transform;
        Utils.ResetTransform(partsTransform);
        float partAngle = 360f / neededParts;
        for (int i = 0; i < neededParts; i++)
        {
            GameObject go = new GameObject("PartIcon");
            go.layer = LayerMask.NameToLayer("ShopOrtho");
            go.transform.parent = partsTransform;
            Utils.ResetTransform(go.transform);
            go.transform.localScale = Vector3.one * 0.8f * SpaceBetweenSlots;

            MeshFilter mf = go.AddComponent<MeshFilter>();
            Utils.AddMeshRenderer(go, SharedPartMaterial);
            partMeshes[i] = mf;

            // Icon i is rotated by -360/N times i, so 3 parts give 0, -120 and -240 degrees.
            go.transform.eulerAngles = new Vector3(0, 0, -partAngle * i);
        }

        //cover
        if (item.NeededParts > 1)
        {
            // The spoke cover is only built for more than one part; its 0.8 scale times spoke
            // length 1 equals the icon's half width, 1.6 times 0.5.
            GameObject cover = new GameObject("PartsCover");
            cover.layer = LayerMask.NameToLayer("ShopOrtho");
            cover.transform.parent = partsTransform;
            cover.transform.localRotation = Quaternion.identity;
            cover.transform.localScale = Vector3.one * 0.4f * SpaceBetweenSlots;
            cover.transform.localPosition = new Vector3(0, 0, -SpaceBetweenSlots - 0.05f);

            MeshFilter mf = cover.AddComponent<MeshFilter>();
            mf.mesh = ShopSlotMeshBuilder.GetSlotCover(item.rarity);
            Utils.AddMeshRenderer(cover, SharedUnlitMaterial);
            coverMesh = mf;
        }
    }

    /// <summary>
    /// Collected parts (index below unlockedParts) get the unlocked wedge at depth 2, the rest the
    /// locked wedge at depth -2; e.g. 5 needed and 2 collected fills icons 0 and 1. Once the item
    /// is unlocked the icons and cover are destroyed and nulled, so later calls do nothing more.
    /// </summary>
    public void UpdatePartIcons()
    {
        if (item.IsUnlocked)
        {
            if (partMeshes != null)
            {
                for (int i = 0; i < partMeshes.Length; i++)
                {
                    Destroy(partMeshes[i].gameObject);
                }
                partMeshes = null;
            }
            if (coverMesh != null)
            {
                Destroy(coverMesh.gameObject);
                coverMesh = null;
            }
            return;
        }

        int unlockedParts = item.unlockedParts;
        for (int i = 0; i < partMeshes.Length; i++)
        {
            if (i + 1 <= unlockedParts)
            {
                partMeshes[i].sharedMesh = ShopSlotMeshBuilder.GetUnlockedSlotPart(item.rarity);
                partMeshes[i].transform.localPosition = new Vector3(0f, 0f, UnlockedPartDepth);
            }
            else
            {
                partMeshes[i].sharedMesh = ShopSlotMeshBuilder.GetLockedSlotPart(item.rarity);
                partMeshes[i].transform.localPosition = new Vector3(0f, 0f, LockedPartDepth);
            }
        }
    }

    /// <summary>
    /// Needs a child named bg carrying both a MeshFilter and a MeshRenderer.
    /// </summary>
    private void SetBackground()
    {
        Transform backgroundTransform = transform.Find("bg");
        MeshFilter bgMeshFilter = backgroundTransform.GetComponent<MeshFilter>();
        bgMeshFilter.transform.localScale = Vector3.one * SpaceBetweenSlots;
        bgMeshFilter.sharedMesh = ShopSlotMeshBuilder.GetSlotBase(item.rarity);
        bgMeshFilter.transform.localPosition = new Vector3(0, 0, 2.2f);
        MeshRenderer bgMeshRenderer = backgroundTransform.GetComponent<MeshRenderer>();
        bgMeshRenderer.sharedMaterial = SharedUnlitMaterial;
    }

    /// <summary>
    /// Focusing an unlocked item starts an endless 5-second turn about local z. Unfocusing cancels
    /// the stored tween and rotates back to baseEulerRotation over 1 second. Locked items never
    /// spin.
    /// </summary>
    public void SetFocus(bool state)
    {
        if (state && item.IsUnlocked)
        {
            rotationHandle = LeanTween.rotateLocal(previewObject, new Vector3(0f, 0f, 360f), 5f).setLoopClamp();
        }
        else if (rotationHandle != null)
        {
            LeanTween.cancel(rotationHandle.id);
            LeanTween.rotate(previewObject, baseEulerRotation, 1f);
        }
    }
}
