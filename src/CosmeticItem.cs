using System;
using UnityEngine;

/// <summary>
/// A ball or a hat of the shop. ItemsContainer holds them; Shop keeps how many parts of each are unlocked.
/// </summary>
[Serializable]
public class CosmeticItem
{
    public enum ItemType
    {
        Ball,
        Hat
    }

    /// <summary>
    /// Shop rolls a rarity by its index in the ticket's chances (normal, rare, legendary), so Default goes last.
    /// </summary>
    public enum Rarity
    {
        Normal,
        Rare,
        Legendary,
        /// <summary>
        /// Default has no chance of its own and must stay after Legendary.
        /// </summary>
        Default
    }

    /// <summary>
    /// What Shop saves of an item: i - id, u - unlocked parts (-1 when the whole item is unlocked).
    /// </summary>
    [Serializable]
    public class PrefsRecord
    {
        public int i;
        public int u;
    }

    public static class Colors
    {
        private static readonly Color DefaultColor = new Color(0.45f, 0.45f, 0.45f);
        private static readonly Color NormalColor = new Color(0.15f, 0.45f, 0.85f);
        private static readonly Color RareColor = new Color(0.55f, 0.2f, 0.8f);
        private static readonly Color LegendaryColor = new Color(0.9f, 0.55f, 0.05f);

        public static readonly Color DefaultColorLighter = new Color(0.75f, 0.75f, 0.75f);
        public static readonly Color NormalColorLighter = new Color(0.45f, 0.7f, 1f);
        public static readonly Color RareColorLighter = new Color(0.8f, 0.5f, 1f);
        public static readonly Color LegendaryColorLighter = new Color(1f, 0.8f, 0.3f);

        public static Color GetRarityColor(Rarity rarity, bool lighter)
        {
            switch (rarity)
            {
                case Rarity.Normal: return lighter ? NormalColorLighter : NormalColor;
                case Rarity.Rare: return lighter ? RareColorLighter : RareColor;
                case Rarity.Legendary: return lighter ? LegendaryColorLighter : LegendaryColor;
            }

            // Default, and any other value, gets gray.
            return lighter ? DefaultColorLighter : DefaultColor;
        }
    }

    public int id;
    public string itemName;
    public ItemType itemType;
    public Rarity rarity;
    public GameObject prefab;

    /// <summary>
    /// Not taken from the asset: Shop sets it from the saved record.
    /// </summary>
    [NonSerialized]
    public int unlockedParts;

    public int NeededParts
    {
        get { return PartsPerRarity(rarity); }
    }

    public bool IsUnlocked
    {
        // Parts beyond the needed count still mean unlocked.
        get { return unlockedParts >= NeededParts; }
    }

    public string ItemNameWithProgress
    {
        // "Cap 2/5" for an item named Cap with 2 of 5 parts.
        get { return itemName + " " + unlockedParts + "/" + NeededParts; }
    }

    public static int PartsPerRarity(Rarity rarity)
    {
        // Needs Shop.Instance to exist.
        return Shop.Instance.PartsPerRarity(rarity);
    }

    public static string RarityName(Rarity rarity)
    {
        return rarity.ToString();
    }

    public PrefsRecord GetPrefsRecord()
    {
        // A whole item saves -1 instead of its count: 5 of 5 saves -1, 2 of 5 saves 2.
        return new PrefsRecord { i = id, u = IsUnlocked ? -1 : unlockedParts };
    }
}
