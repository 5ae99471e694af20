/*
 * Has the Shop instantiate ball or hat cosmetic items as children of this transform, then gives
 * each one the same scale and rotation.
 */
using UnityEngine;

public class ScrollerPopulator : MonoBehaviour {
    public CosmeticItem.ItemType itemsType;
    public Vector3 baseRotation;
    public float baseScale = 1;
    
    public void Populate() {
        var items = itemsType == CosmeticItem.ItemType.Ball
            ? Shop.InstantiateCosmeticItems(transform, Shop.Instance.Balls)
            : Shop.InstantiateCosmeticItems(transform, Shop.Instance.Hats);
        
        for (var i = 0; i < items.Count; i++) {
            items[i].localScale = Vector3.one * baseScale;
            items[i].localRotation = Quaternion.Euler(baseRotation);
        }
    }
}
