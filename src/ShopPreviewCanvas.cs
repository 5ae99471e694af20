/*
 * Sizes one strip's label canvas and places its four rarity labels. Awake fills each label with
 * its uppercased rarity name and lighter rarity color. ShopPreview calls SetWidth once per strip
 * and SetLabel at the start of each rarity run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class ShopPreviewCanvas :MonoBehaviour
    {
        [SerializeField] private Image defaultLabel;
        [SerializeField] private Image normalLabel;
        [SerializeField] private Image rareLabel;
        [SerializeField] private Image legendaryLabel;
        

        private void Awake()
        {
            // Each label's text comes from the first Text component found in its children.
            defaultLabel.GetComponentInChildren<Text>().text = CosmeticItem.RarityName(CosmeticItem.Rarity.Default).ToUpper();
            defaultLabel.color = CosmeticItem.Colors.DefaultColorLighter;
            normalLabel.GetComponentInChildren<Text>().text = CosmeticItem.RarityName(CosmeticItem.Rarity.Normal).ToUpper();
            normalLabel.color = CosmeticItem.Colors.NormalColorLighter;
            rareLabel.GetComponentInChildren<Text>().text = CosmeticItem.RarityName(CosmeticItem.Rarity.Rare).ToUpper();
            rareLabel.color = CosmeticItem.Colors.RareColorLighter;
            legendaryLabel.GetComponentInChildren<Text>().text = CosmeticItem.RarityName(CosmeticItem.Rarity.Legendary).ToUpper();
            legendaryLabel.color = CosmeticItem.Colors.LegendaryColorLighter;
        }

        /// <summary>
        /// Sets the width and moves the anchored x to half of it, so 10 items at 2 units each give
        /// width 20 at x 10.
        /// </summary>
        public void SetWidth(float width)
        {
            var rect = GetComponent<RectTransform>();
            var pos = rect.anchoredPosition;
            pos.x = width / 2;
            rect.anchoredPosition = pos;
            var size = rect.sizeDelta;
            size.x = width;
            rect.sizeDelta = size;
        }

        /// <summary>
        /// Moves one rarity's label to the given x along the strip. Only the x of its anchored
        /// position changes, and a rarity outside the four throws.
        /// </summary>
        public void SetLabel(CosmeticItem.Rarity rarity, float xAnchorPosition)
        {
            RectTransform rect;
            
            switch (rarity)
            {
                case CosmeticItem.Rarity.Normal:
                    rect = normalLabel.rectTransform;
                    break;
                case CosmeticItem.Rarity.Rare:
                    rect = rareLabel.rectTransform;
                    break;
                case CosmeticItem.Rarity.Legendary:
                    rect = legendaryLabel.rectTransform;
                    break;
                case CosmeticItem.Rarity.Default:
                    rect = defaultLabel.rectTransform;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null);
            }
            
            var pos = rect.anchoredPosition;
            pos.x = xAnchorPosition;
            rect.anchoredPosition = pos;
        }
    }
