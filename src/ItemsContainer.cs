/*
 * Asset holding the lists of cosmetic ball and hat items.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemsContainer : ScriptableObject
{
    public List<CosmeticItem> balls;
    public List<CosmeticItem> hats;
}
