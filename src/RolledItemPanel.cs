/*
 * Presents a rolled cosmetic item in three stages. ShowClosedBall shows the tap prompt, SetObject
 * builds a fitted 3D model plus a ring of part slots, and ShowObject pops it in. New items then
 * reveal the buttons. Duplicates play a burn-away effect that ends by reopening the shop lottery.
 * Hide scales the model away, destroys it and restores the background gradient captured in Start
 * and ShowObject. IsVisible guards Hide against running twice.
 */
using UnityEngine;
using UnityEngine.UI;

public class RolledItemPanel : MonoBehaviour
{
	[SerializeField] private GameObject tapToOpenObject;
	[SerializeField] private Text duplicateText, itemNameText;
	[SerializeField] private Image rarityLabel;
	[SerializeField] private GuiRectAnim buttonsParent, backButtonParent;
	[SerializeField] private GuiRectAnim[] labelsParents;
	[SerializeField] private GameObject hatsButton, ballsButton;
	[SerializeField] private Transform rolledItemParent;
	[SerializeField] private RotatingRays rays;
	[SerializeField] private SpriteRenderer glowingBallSprite;
	[SerializeField] private Color[] rarityColors;

	public CosmeticItem RolledItem { get; private set; }
	public bool IsVisible { get; private set; }

	private readonly Color[] baseBgColors = new Color[2];
	private GameObject rolledObject;
	private Transform partsParent;
	private bool isItemNew;

	private void Start()
	{
		var sceneLookManager = SceneLookManager.Instance;
		baseBgColors[0] = sceneLookManager.GetBgGradientTopColor();
		baseBgColors[1] = sceneLookManager.GetBgGradientBottomColor();
		
		// IsVisible is set first so that Hide does not return early and actually resets every
		// element at startup.
		IsVisible = true;
		Hide();
	}

	public void ShowClosedBall()
	{
		IsVisible = true;
		tapToOpenObject.SetActive(true);
	}
	
	public void SetObject(CosmeticItem item, bool isNew)
	{
		// Only one rolled model and parts ring exist at a time; the previous ones are destroyed
		// here.
		if (rolledObject != null)
		{
			Destroy(rolledObject.gameObject);
			if (partsParent != null)
				Destroy(partsParent.gameObject);
		}
		RolledItem = item;

		rolledObject = Instantiate(item.prefab);
		Utils.SetLayerRecursive(rolledObject.transform, rolledItemParent.gameObject.layer);
		rolledObject.transform.parent = rolledItemParent;
		
		var meshFilter = rolledObject.GetComponentInChildren<MeshFilter>();
		var bounds = meshFilter.sharedMesh.bounds;

		rolledObject.transform.localPosition = Vector3.zero;
		var size = bounds.size;
		// Fits the largest mesh dimension to 2.5 units. Bounds of 1 x 0.5 x 2 give a scale of 2.5
		// / 2 = 1.25.
		var scale = 2.5f / Mathf.Max(Mathf.Max(size.x, size.y), size.z);
		rolledObject.transform.localScale = Vector3.one * scale;
		
		// Offsets the model down by its scaled mesh center on Z. A center z of 0.4 at scale 1.25
		// gives y = -0.5.
		rolledObject.transform.localPosition = Vector3.down * (bounds.center.z * scale);

		isItemNew = isNew;

		PreparePartIcons();
	}

	private MeshFilter[] partMeshes;
	private void PreparePartIcons()
	{
		// A fully unlocked item just rolled as new gets no slot ring at all.
		if (isItemNew && RolledItem.IsUnlocked)
			return;
		
		var parts = RolledItem.NeededParts;
		partMeshes = new MeshFilter[parts];
		partsParent = new GameObject("Parts").transform;
		partsParent.parent = rolledItemParent;
		Utils.ResetTransform(partsParent);
		partsParent.localScale = Vector3.one * 3.7f;
		
		// base
		var partBackgroundChild = new GameObject("PartsBackground");
		partBackgroundChild.layer = LayerMask.NameToLayer("ShopOrtho");
		var go = partBackgroundChild;
		go.transform.parent = partsParent;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one * 1.15f;
		go.transform.localPosition = new Vector3(0, 0, 1.1f);
		var meshFilter = go.AddComponent<MeshFilter>();
		meshFilter.mesh = ShopSlotMeshBuilder.GetSlotBase(RolledItem.rarity);
		Utils.AddMeshRenderer(go, Shop.Instance.previewPartMaterial);
		
		// A duplicate of an owned item shows only the base slot, without wedges.
		if (RolledItem.IsUnlocked)
			return;

		//part icons
		var step = 360f / parts;
		// Builds one wedge per needed part, rotated by 360 / parts. With 4 parts they sit at 0,
		// -90, -180 and -270 degrees. The first unlockedParts wedges get the unlocked mesh at z 1;
		// the rest get the locked mesh at z -1.
		for (var i = 0; i < parts; i++)
		{
			partBackgroundChild = new GameObject("PartIcon");
			partBackgroundChild.layer = LayerMask.NameToLayer("ShopOrtho");
			go = partBackgroundChild;
			go.transform.parent = partsParent;
			Utils.ResetTransform(go.transform);
			go.transform.localScale = Vector3.one;
			meshFilter = go.AddComponent<MeshFilter>();
			Utils.AddMeshRenderer(go, Shop.Instance.previewPartMaterial);
			partMeshes[i] = meshFilter;

			go.transform.eulerAngles = new Vector3(0, 0, -step * i);
			if (i + 1 <= RolledItem.unlockedParts)
			{
				partMeshes[i].sharedMesh = ShopSlotMeshBuilder.GetUnlockedSlotPart(RolledItem.rarity);
				partMeshes[i].transform.localPosition = new Vector3(0, 0, 1);
			}
			else
			{
				partMeshes[i].sharedMesh = ShopSlotMeshBuilder.GetLockedSlotPart(RolledItem.rarity);
				partMeshes[i].transform.localPosition = new Vector3(0, 0, -1);
			}
		}
		
		// cover
		if (RolledItem.NeededParts > 1)
		{
			partBackgroundChild = new GameObject("PartsCover");
			partBackgroundChild.layer = LayerMask.NameToLayer("ShopOrtho");
			go = partBackgroundChild;
			go.transform.parent = partsParent;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one * 0.55f;
			go.transform.localPosition = new Vector3(0, 0, -1.1f);
			meshFilter = go.AddComponent<MeshFilter>();
			meshFilter.mesh = ShopSlotMeshBuilder.GetSlotCover(RolledItem.rarity);
			Utils.AddMeshRenderer(go, Shop.Instance.previewUnlitMaterial);
		}
	}
	
	public void ShowObject()
	{
		var sceneLookManager = SceneLookManager.Instance;
		baseBgColors[0] = sceneLookManager.GetBgGradientTopColor();
		baseBgColors[1] = sceneLookManager.GetBgGradientBottomColor();
		// Darkens the background for a newly unlocked item. Colors are multiplied by 0.3 and alpha
		// is reset to 1, since the multiply also scales alpha.
		if (isItemNew && RolledItem.IsUnlocked)
		{
			Color newCol1 = baseBgColors[0] * 0.3f;
			newCol1.a = 1;
			Color newCol2 = baseBgColors[1] * 0.3f;
			newCol2.a = 1;
			sceneLookManager.SetBgGradientColors(newCol1, newCol2);
		}

		tapToOpenObject.SetActive(false);
		
		// Starts from zero scale so the ease-out-back tween grows the model with a slight
		// overshoot to 0.7.
		rolledItemParent.localScale = Vector3.zero;
		ShowLabels();
		
		var tween = LeanTween.scale(rolledItemParent.gameObject, Vector3.one * 0.7f, 0.7f).setEaseOutBack();
		if (isItemNew)
		    tween.setOnComplete(ShowButtons);
		else
			tween.setOnComplete(PlayBurningAnimation);
		
		if (isItemNew && RolledItem.IsUnlocked)
		{
			// rarityColors is indexed by the rarity enum value, so it needs an entry for each
			// rarity.
			rays.Color = rarityColors[(int) RolledItem.rarity];
			rays.Show();
		}
	}

	/// <summary>
	/// Runs only for duplicates, for which PreparePartIcons always created partsParent. After a
	/// one-second pause the model is swapped for a glow sprite. The sprite fades from opaque to
	/// clear while growing from 2.1 to 3.5 over one second, and then the lottery reopens.
	/// </summary>
	private void PlayBurningAnimation()
	{
		LeanTween.delayedCall(1f, () =>
		{
			glowingBallSprite.gameObject.SetActive(true);
			glowingBallSprite.color = Color.white;
			glowingBallSprite.transform.localScale = Vector3.one * 2.1f;
			rolledObject.SetActive(false);
			partsParent.gameObject.SetActive(false);
			Shop.Instance.UpdateDustBar();
			
			for (var i = 0; i < labelsParents.Length; i++)
			{
				labelsParents[i].Hide();
			}

			LeanTween.value(gameObject, value =>
			{
				glowingBallSprite.color = new Color(1, 1, 1, 1 - value);
				glowingBallSprite.transform.localScale = Vector3.Lerp(Vector3.one * 2.1f, Vector3.one * 3.5f, value);
			}, 0, 1, 1).setOnComplete(()=>
			{
				glowingBallSprite.gameObject.SetActive(false);
				Shop.Instance.ShowLottery();
			});
		});
	}

	private void ShowButtons()
	{
		var isBall = RolledItem.itemType == CosmeticItem.ItemType.Ball;
		ballsButton.SetActive(isBall);
		hatsButton.SetActive(!isBall);
			
		buttonsParent.Show();
		backButtonParent.Show();
	}

	private void ShowLabels()
	{
		var isBall = RolledItem.itemType == CosmeticItem.ItemType.Ball;
		rarityLabel.GetComponentInChildren<Text>().text = CosmeticItem.RarityName(RolledItem.rarity).ToUpper();
		rarityLabel.color = CosmeticItem.Colors.GetRarityColor(RolledItem.rarity, true);
		string headline, itemName;
		// The headline is NEW BALL or NEW HAT for a completed new item, NEW PART for a new but
		// incomplete one (shown with its progress), and DUPLICATE otherwise.
		if (isItemNew)
		{
			if (RolledItem.IsUnlocked)
			{
				headline = isBall ? "NEW BALL!" : "NEW HAT!";
				itemName = RolledItem.itemName;
			}
			else
			{
				headline = "NEW PART!";
				itemName = RolledItem.ItemNameWithProgress;
			}
		}
		else
		{
			headline = "DUPLICATE";
			itemName = RolledItem.itemName;
		}
		duplicateText.text = headline;
		itemNameText.text = itemName;
		
		for (var i = 0; i < labelsParents.Length; i++)
		{
			labelsParents[i].Show();
		}
	}

	public void Hide()
	{
		if (!IsVisible)
			return;
		IsVisible = false;
		
		buttonsParent.Hide();
		backButtonParent.Hide();

		for (var i = 0; i < labelsParents.Length; i++)
		{
			labelsParents[i].Hide();
		}

		SceneLookManager.Instance.SetBgGradientColors(baseBgColors[0], baseBgColors[1]);
		rays.Hide();
		tapToOpenObject.gameObject.SetActive(false);
		
		if (rolledObject == null)
			return;

		// the objects shown now: a new item may be set before the tween ends
		var hiddenObject = rolledObject;
		var hiddenParts = partsParent;
		LeanTween.scale(rolledItemParent.gameObject, Vector3.zero, 0.4f).setOnComplete(() =>
		{
			Destroy(hiddenObject.gameObject);
			if (hiddenParts != null)
				Destroy(hiddenParts.gameObject);
		});
	}
}
