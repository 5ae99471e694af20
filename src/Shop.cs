/*
 * Runs the cosmetics shop for balls and hats, with a lottery that sells items for money or free
 * tickets, and keeps per-item unlock progress in player prefs. Initialize builds id-keyed
 * dictionaries and id-to-index maps from itemsContainer, then loads saved progress, the dust and
 * free-ticket counters and the equipped ids. ButtonRoll charges a ticket, picks an item through
 * RollItem, and either unlocks one part of it or turns a duplicate into dust. UseTicketAnim then
 * plays the result. The state field drives which list the preview shows and which buttons
 * UpdateBoard reveals. Every Button handler and animation coroutine respects the shared lockInput
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class Shop : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by Instance, so code that reaches the shop before Awake still gets an
    /// initialized object.
    /// </summary>
    static Shop _instance;

    [SerializeField] private ItemsContainer itemsContainer;
    [SerializeField] private ShopPreview shopPreview;
    [SerializeField] private SpriteColorAnim mainPreviewPaddle;

    public Material previewPartMaterial;
    public Material previewUnlitMaterial;

    public GuiRectAnim[] buttonHighlights;

    public PlayerPreviewObject shopPlayerPreview;
    public PlayerPreviewObject menuPlayerPreview;

    public GuiRectAnim buttonEquip;
    public GuiRectAnim buttonUnequip;

    public TicketButtons ticketButtons;
    public RolledItemPanel rolledItemPanel;

    public MidButtonAnim lotteryButtonHighligh;
    public LotteryMachine lotteryMachine;
    public RotateHat rotateHat;

    public Text objectName;

    public Transform unlockParticleTransform;

    [SerializeField] private Color[] backgroundColors;
    /// <summary>
    /// Holds the scene gradient captured in Show, so that Hide can restore it after the shop
    /// colours have replaced it.
    /// </summary>
    private Color[] defaultColors;

    /// <summary>
    /// Serializable tuning for the lottery: pick chances per ticket type, dust paid for duplicates,
    /// parts granted per rarity, and which ticket type a free ticket pays for.
    /// </summary>
    [Serializable]
    public struct LootCrateParams
    {
        /// <summary>
        /// The three rarity weights are relative, not required to sum to 1; RollItem divides the
        /// roll by the sum of the allowed weights. uniqueItem is a separate probability in 0..1 for
        /// restricting the pick to items not yet unlocked.
        /// </summary>
        [Serializable]
        public struct TicketChances
        {
            public float uniqueItem;
            public float rarityNormal;
            public float rarityRare;
            public float rarityLegendary;
        }

        public TicketChances silverTicket;
        public TicketChances goldTicket;

        /// <summary>
        /// Dust needed for one free ticket; the Dust setter converts every full multiple of this
        /// into FreeTickets.
        /// </summary>
        public int ashesForTicket;
        public int ashesNormal;
        public int ashesRare;
        public int ashesLegendary;

        public int partsNormal;
        public int partsRare;
        public int partsLegendary;

        /// <summary>
        /// Compared only against "gold"; any other value makes free tickets pay for the silver
        /// ticket (type 0).
        /// </summary>
        public string ashTicketType;
    }

    /// <summary>
    /// Builds a fresh value on each read, so callers can change their copy without touching the
    /// defaults.
    /// </summary>
    public static LootCrateParams DefaultLootCrateParams
    {
        get
        {
            return new LootCrateParams()
            {
                silverTicket = new LootCrateParams.TicketChances()
                {
                    uniqueItem = 0f,
                    rarityNormal = 0.9f,
                    rarityRare = 0.09f,
                    rarityLegendary = 0.01f
                },
                goldTicket = new LootCrateParams.TicketChances()
                {
                    uniqueItem = 0.5f,
                    rarityNormal = 0.2f,
                    rarityRare = 0.7f,
                    rarityLegendary = 0.1f
                },

                ashesForTicket = 10,
                ashesNormal = 1,
                ashesRare = 2,
                ashesLegendary = 5,

                partsNormal = 1,
                partsRare = 2,
                partsLegendary = 3,

                ashTicketType = "gold"
            };
        }
    }

    /// <summary>
    /// Searches the scene on first use and initializes the found shop at once; Initialize is
    /// guarded, so the later Awake call does nothing more.
    /// </summary>
    public static Shop Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<Shop>();
                _instance.Initialize();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Replaced as a whole by UpdateLootCrateParams; the Dust setter, RollItem, ButtonRoll and
    /// PartsPerRarity all read it.
    /// </summary>
    private LootCrateParams lootCrateParams = DefaultLootCrateParams;

    private bool isVisible;

    /// <summary>
    /// Backing store for Dust, held as an ObscuredInt and converted implicitly to and from int.
    /// </summary>
    ObscuredInt dust = 0;

    /// <summary>
    /// Writing here both stores and persists the value, and turns surplus dust into free tickets.
    /// Example with ashesForTicket 10: setting 23 runs the loop twice, adds 2 tickets and leaves 3
    /// stored.
    /// </summary>
    public int Dust
    {
        get { return dust; }
        set
        {
            dust = value;

            // Each FreeTickets increment goes through its setter, so the ticket count is saved to
            // prefs on every pass of the loop.
            while (dust >= lootCrateParams.ashesForTicket)
            {
                dust -= lootCrateParams.ashesForTicket;
                FreeTickets++;
            }

            GameDataManager.SetInt(GameDataManager.PrefsType.dust, (int) dust);
        }
    }

    ObscuredInt freeTickets = 0;

    public int FreeTickets
    {
        get { return freeTickets; }
        set
        {
            freeTickets = value;
            GameDataManager.SetInt(GameDataManager.PrefsType.freeTickets, (int) freeTickets);
        }
    }

    /// <summary>
    /// Null until Initialize sets the equipped ids, so the EquippedBallId and EquippedHatId getters
    /// must not run earlier.
    /// </summary>
    private CosmeticItem equippedBall;
    private CosmeticItem equippedHat;

    private int EquippedBallId
    {
        get { return equippedBall.id; }
        set { equippedBall = GetBall(value); }
    }

    private int EquippedHatId
    {
        get { return equippedHat.id; }
        set { equippedHat = GetHat(value); }
    }

    /// <summary>
    /// Maps an item id to its position in itemsContainer's list; the player preview objects are
    /// addressed by that position, not by id.
    /// </summary>
    Dictionary<int, int> ballIdToIndex;
    Dictionary<int, int> hatIdToIndex;

    public Dictionary<int, CosmeticItem> Balls { get; private set; }
    public Dictionary<int, CosmeticItem> Hats { get; private set; }

    /// <summary>
    /// Lottery and NewItemPanel count as neither list, so IsObjectEquipped and the one-argument
    /// IsObjectUnlocked give false in those states, except for id 0.
    /// </summary>
    private ShopState state = ShopState.Balls;

    public enum ShopState
    {
        Balls = 0,
        Hats = 1,
        Lottery = 2,
        NewItemPanel = 3,
    }

    private CosmeticItemSaveData saveData;

    /// <summary>
    /// Creates one instance of each item's prefab under parent, in the dictionary's enumeration
    /// order. It copies the parent's layer down the whole hierarchy so the copies share the
    /// parent's layer.
    /// </summary>
    public static List<Transform> InstantiateCosmeticItems(Transform parent, Dictionary<int, CosmeticItem> items)
    {
        var itemsAsTransform = new List<Transform>();

        foreach (var keyValue in items)
        {
            var obj = Instantiate(keyValue.Value.prefab, parent);
            Utils.SetLayerRecursive(obj.transform, parent.gameObject.layer);
            itemsAsTransform.Add(obj.transform);
        }

        return itemsAsTransform;
    }

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Initialize is called again only to cover ordering; the flag makes it a no-op after Awake.
    /// The previews are set one frame later, after which the shop hides itself until Show is
    /// called.
    /// </summary>
    IEnumerator Start()
    {
        Initialize();

        yield return null;

        StartInitPreviews();

        shopPreview.HideImmediately();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Guards Initialize, which is reachable from Awake, Start and Instance; running it twice would
    /// throw, because Dictionary.Add rejects the ids already present.
    /// </summary>
    bool initialized = false;

    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        Balls = new Dictionary<int, CosmeticItem>();
        ballIdToIndex = new Dictionary<int, int>();

        var counter = 0;
        foreach (var item in itemsContainer.balls)
        {
            // Progress is reset before loading, so only saved data or legacy import raises it; an
            // item missing from the save stays at zero parts.
            item.unlockedParts = 0;
            // Duplicate ids in itemsContainer throw here, since Add rejects an existing key.
            Balls.Add(item.id, item);
            ballIdToIndex.Add(item.id, counter++);
        }

        Hats = new Dictionary<int, CosmeticItem>();
        hatIdToIndex = new Dictionary<int, int>();

        counter = 0;
        foreach (var item in itemsContainer.hats)
        {
            item.unlockedParts = 0;
            Hats.Add(item.id, item);
            hatIdToIndex.Add(item.id, counter++);
        }

        // One shared buffer, reused by both save methods, which clear it before each write.
        saveData = new CosmeticItemSaveData();

        LoadBallsData();
        LoadHatsData();

        // Anything other than exactly two colours is replaced with white over black, because Show
        // reads indexes 0 and 1.
        if (backgroundColors == null || backgroundColors.Length != 2)
        {
            backgroundColors = new Color[2];
            backgroundColors[0] = Color.white;
            backgroundColors[1] = Color.black;
        }

        defaultColors = new Color[2];

        shopPreview.Initialize();
        // Selection changes from the preview come back through HandleSelectedItem to refresh the
        // player preview and the board.
        shopPreview.OnSelectedItemChanged += HandleSelectedItem;

        // Assigned through the properties, so stored dust at or above ashesForTicket is converted
        // to tickets at load, and both values are written back.
        Dust = GameDataManager.GetInt(GameDataManager.PrefsType.dust, 0);
        FreeTickets = GameDataManager.GetInt(GameDataManager.PrefsType.freeTickets, 0);

        // GetBall and GetHat throw if the saved id is not in the container; a missing pref yields
        // id 0.
        EquippedBallId = GameDataManager.PlayerPrefsGetInt("equippedBallID", 0);
        EquippedHatId = GameDataManager.PlayerPrefsGetInt("equippedHatID", 0);
    }

    /// <summary>
    /// Reloads saved progress after swapping parameters, so records saved as fully unlocked are
    /// resolved again to each item's NeededParts. The ticket buttons and the preview are refreshed
    /// to match.
    /// </summary>
    public void UpdateLootCrateParams(LootCrateParams newParams)
    {
        lootCrateParams = newParams;
        LoadBallsData();
        LoadHatsData();
        ticketButtons.UpdateParams(newParams);
        shopPreview.Reinitialize();
    }

    public Transform InstantiateCurrentBall()
    {
        return Instantiate(equippedBall.prefab).transform;
    }

    /// <summary>
    /// Returns 0 for Default and for any rarity not listed.
    /// </summary>
    public int PartsPerRarity(CosmeticItem.Rarity rarity)
    {
        switch (rarity)
        {
            case CosmeticItem.Rarity.Normal: return lootCrateParams.partsNormal;
            case CosmeticItem.Rarity.Rare: return lootCrateParams.partsRare;
            case CosmeticItem.Rarity.Legendary: return lootCrateParams.partsLegendary;
        }

        return 0;
    }

    public Transform InstantiateCurrentHat()
    {
        return Instantiate(equippedHat.prefab).transform;
    }

    /// <summary>
    /// Throws for an unknown id, unlike HandleSelectedItem, which indexes the maps directly.
    /// </summary>
    public int GetBallIndexFromId(int id)
    {
        if (!ballIdToIndex.ContainsKey(id))
        {
            throw new Exception(string.Format("Ball with ID {0} doesn't exist!", id.ToString()));
        }

        return ballIdToIndex[id];
    }

    public int GetHatIndexFromId(int id)
    {
        if (!hatIdToIndex.ContainsKey(id))
        {
            throw new Exception(string.Format("Hat with ID {0} doesn't exist!", id.ToString()));
        }

        return hatIdToIndex[id];
    }

    /// <summary>
    /// Same lookup as Balls[id], but with a message naming the missing id instead of a bare
    /// KeyNotFoundException.
    /// </summary>
    private CosmeticItem GetBall(int id)
    {
        if (!Balls.ContainsKey(id))
        {
            throw new Exception(string.Format("Ball with ID {0} doesn't exist!", id.ToString()));
        }

        return Balls[id];
    }

    private CosmeticItem GetHat(int id)
    {
        if (!Hats.ContainsKey(id))
        {
            throw new Exception(string.Format("Hat with ID {0} doesn't exist!", id.ToString()));
        }

        return Hats[id];
    }

    /// <summary>
    /// Both previews show the equipped ball and hat. It runs from Start after Initialize has set
    /// the equipped items.
    /// </summary>
    private void StartInitPreviews()
    {
        shopPlayerPreview.SetBallPreview(GetBallIndexFromId(EquippedBallId));
        menuPlayerPreview.SetBallPreview(GetBallIndexFromId(EquippedBallId));

        shopPlayerPreview.SetHatPreview(GetHatIndexFromId(EquippedHatId));
        menuPlayerPreview.SetHatPreview(GetHatIndexFromId(EquippedHatId));
    }

    /// <summary>
    /// Shows the selected item on the shop preview together with whatever is equipped in the other
    /// slot. A selected ball is shown wearing the equipped hat, and a selected hat on the equipped
    /// ball.
    /// </summary>
    private void HandleSelectedItem()
    {
        var item = shopPreview.SelectedItem;

        if (item == null)
        {
            return;

        }
        switch (item.itemType)
        {
            case CosmeticItem.ItemType.Ball:
                shopPlayerPreview.SetBallPreview(ballIdToIndex[item.id]);
                shopPlayerPreview.SetHatPreview(hatIdToIndex[EquippedHatId]);
                break;
            case CosmeticItem.ItemType.Hat:
                shopPlayerPreview.SetHatPreview(hatIdToIndex[item.id]);
                shopPlayerPreview.SetBallPreview(ballIdToIndex[EquippedBallId]);
                break;
        }

        UpdateBoard();
    }

    /// <summary>
    /// ticketType 0 is silver and any other value is gold. Payment is taken before rolling: a free
    /// ticket if one is allowed for this type, otherwise money. If the player cannot pay, the
    /// diamond shop opens and nothing is rolled.
    /// </summary>
    public void ButtonRoll(int ticketType)
    {
        if (lockInput)
        {
            return;
        }

        var goldIsAsh = lootCrateParams.ashTicketType == "gold";

        // Free tickets apply to one ticket type only. With ashTicketType "gold" they pay for gold
        // rolls (type not 0); otherwise only for silver rolls (type 0).
        var isFree = freeTickets > 0 &&
                     ((ticketType == 0 && !goldIsAsh) || (ticketType != 0 && goldIsAsh));

        if (isFree)
        {
            FreeTickets--;
        }
        else
        {
            // Fixed prices: 400 for silver, 1500 for gold; CanBuyTicket checks only the silver
            // price.
            var cost = ticketType == 0 ? 400 : 1500;

            if (MissionsManager.Instance.HasMoney(cost))
            {
                MissionsManager.Instance.SpendMoney(cost);
            }
            else
            {
                GameManager.Instance.ShowDiamondShop();
                return;
            }
        }

        // The item and its reward are settled here, before any animation, so closing the shop
        // mid-animation does not undo them.
        var item = RollItem(ticketType);
        // An item counts as new until fully unlocked, so a partly collected item gains one more
        // part rather than dust.
        var isNew = !item.IsUnlocked;

        if (isNew)
        {
            UnlockPart(item);
            shopPreview.UpdateItemPreview(item);
        }
        else
        {
            // Duplicates pay dust by rarity, which can roll over into free tickets through the
            // Dust setter.
            switch (item.rarity)
            {
                case CosmeticItem.Rarity.Normal: Dust += lootCrateParams.ashesNormal;
                    break;
                case CosmeticItem.Rarity.Rare: Dust += lootCrateParams.ashesRare;
                    break;
                case CosmeticItem.Rarity.Legendary: Dust += lootCrateParams.ashesLegendary;
                    break;
                case CosmeticItem.Rarity.Default: Debug.LogError("Default item was rolled, this shouldn't happen!");
                    break;
            }
        }

        // The coroutine sets lockInput for its whole run, so further rolls and tab changes are
        // ignored until the animation ends.
        StartCoroutine(UseTicketAnim(ticketType, item, isFree, isNew));
    }

    /// <summary>
    /// Picks a rarity by weighted roll, then an item of that rarity uniformly from balls and hats
    /// together.
    /// </summary>
    private CosmeticItem RollItem(int ticketType)
    {
        var ticketChances = ticketType == 0 ? lootCrateParams.silverTicket : lootCrateParams.goldTicket;

        // Index i is treated as the rarity's integer value both in the casts and in the
        // comparisons below. This array's order must therefore match those enum values.
        float[] rarityChances = new[]
        {
            ticketChances.rarityNormal, ticketChances.rarityRare, ticketChances.rarityLegendary
        };

        var items = new List<CosmeticItem>();

        items.AddRange(Balls.Values);
        items.AddRange(Hats.Values);

        // With uniqueItem 0 this is never true, since Random.Range(0f, 1f) cannot return less than
        // 0; so silver tickets by default draw from all items.
        var rollUnique = UnityEngine.Random.Range(0f, 1f) < ticketChances.uniqueItem;
        var allowedRarity = new bool[rarityChances.Length];
        var anyAllowed = false;

        // Restricts the roll to rarities that still have locked items. Example: if every legendary
        // is unlocked, allowed becomes {true, true, false}.
        if (rollUnique)
        {
            for (var i = 0; i < allowedRarity.Length; i++)
            {
                allowedRarity[i] = items.Any(x => (int) x.rarity == i && !x.IsUnlocked);

                if (allowedRarity[i])
                {
                    anyAllowed = true;
                }
            }
        }

        // If no unique roll happened, or no locked item is left anywhere, every rarity is allowed
        // and the pick later ignores unlock state.
        if (!anyAllowed)
        {
            for (var i = 0; i < allowedRarity.Length; i++)
            {
                allowedRarity[i] = true;
            }
        }

        // Only allowed weights are summed, so a removed rarity's share is spread over the rest.
        // For gold with legendary excluded: 0.2 + 0.7 = 0.9.
        var maxRarityChance = 0f;

        for (var i = 0; i < rarityChances.Length; i++)
        {
            if (allowedRarity[i])
            {
                maxRarityChance += rarityChances[i];
            }
        }

        var roll = UnityEngine.Random.Range(0f, maxRarityChance);
        var result = CosmeticItem.Rarity.Legendary;

        var count = 0f;

        for (var i = 0; i < rarityChances.Length; i++)
        {
            if (allowedRarity[i])
            {
                // Walks the allowed weights cumulatively. Silver example: total 1.0, roll 0.95;
                // Normal covers up to 0.9 and fails, Rare covers up to 0.99 and is chosen.
                if (count + rarityChances[i] >= roll)
                {
                    result = (CosmeticItem.Rarity) i;
                    break;
                }

                count += rarityChances[i];
            }
        }

        // The locked-only filter is used only when the unique restriction was in effect, matching
        // the rarities allowed above.
        items = rollUnique && anyAllowed
            ? items.Where(x => x.rarity == result && !x.IsUnlocked).ToList()
            : items.Where(x => x.rarity == result).ToList();

        // The integer Random.Range excludes its upper bound, so every index from 0 to Count-1 is
        // possible.
        return items[UnityEngine.Random.Range(0, items.Count)];
    }

    /// <summary>
    /// Writes every ball's record as JSON under "shopBallsData" and asks GameDataManager to persist
    /// at once.
    /// </summary>
    private void SaveBallsData()
    {
        // Cleared first because saveData is shared with SaveHatsData; otherwise hat records would
        // end up in the ball save.
        saveData.data.Clear();

        foreach (var item in Balls)
        {
            saveData.data.Add(item.Value.GetPrefsRecord());
        }

        GameDataManager.PlayerPrefsSetString("shopBallsData", JsonUtility.ToJson(saveData));
        GameDataManager.Instance.Save();
    }

    private void SaveHatsData()
    {
        saveData.data.Clear();

        foreach (var item in Hats)
        {
            saveData.data.Add(item.Value.GetPrefsRecord());
        }

        GameDataManager.PlayerPrefsSetString("shopHatsData", JsonUtility.ToJson(saveData));
        GameDataManager.Instance.Save();
    }

    /// <summary>
    /// Applies saved progress onto Balls. An empty or unreadable save falls back to
    /// ImportLegacySaveData, which also writes a fresh JSON save.
    /// </summary>
    private void LoadBallsData()
    {
        var data = GameDataManager.PlayerPrefsGetString("shopBallsData", string.Empty);

        if (string.IsNullOrEmpty(data))
        {
            ImportLegacySaveData(ShopState.Balls);
            return;
        }

        try
        {
            var save = JsonUtility.FromJson<CosmeticItemSaveData>(data);

            foreach (var item in save.data)
            {
                if (!Balls.ContainsKey(item.i))
                {
                    Debug.LogWarning(string.Format("Ball with ID {0} was not found!", item.i.ToString()));
                    continue;
                }

                // A u of -1 is expanded to this item's current NeededParts; any other value is
                // copied as is.
                Balls[item.i].unlockedParts = item.u == -1 ? Balls[item.i].NeededParts : item.u;
            }
        }
        catch (Exception e)
        {
            // After a parse failure the legacy import rewrites the ball save, so broken JSON is
            // replaced rather than retried.
            Debug.LogError(e);
            ImportLegacySaveData(ShopState.Balls);
        }
    }

    /// <summary>
    /// Same as LoadBallsData for Hats and the "shopHatsData" key.
    /// </summary>
    private void LoadHatsData()
    {
        var data = GameDataManager.PlayerPrefsGetString("shopHatsData", string.Empty);

        if (string.IsNullOrEmpty(data))
        {
            ImportLegacySaveData(ShopState.Hats);
            return;
        }

        try
        {
            var save = JsonUtility.FromJson<CosmeticItemSaveData>(data);

            foreach (var item in save.data)
            {
                if (!Hats.ContainsKey(item.i))
                {
                    Debug.LogWarning(string.Format("Hat with ID {0} was not found!", item.i.ToString()));
                    continue;
                }

                Hats[item.i].unlockedParts = item.u == -1 ? Hats[item.i].NeededParts : item.u;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            ImportLegacySaveData(ShopState.Hats);
        }
    }

    // the balls load first: their import saves no hats, whose saved parts are not loaded yet
    private void ImportLegacySaveData(ShopState loading)
    {
        // Only raises items to fully unlocked and never lowers them, so progress already loaded
        // from JSON survives when the hats path saves balls again.
        foreach (var kv in Balls)
        {
            var item = kv.Value;

            if (IsObjectUnlockedLegacy(ShopState.Balls, item.id))
            {
                item.unlockedParts = item.NeededParts;
            }
        }

        foreach (var kv in Hats)
        {
            var item = kv.Value;

            if (IsObjectUnlockedLegacy(ShopState.Hats, item.id))
            {
                item.unlockedParts = item.NeededParts;
            }
        }

        // The ball save is rewritten on both calls. The hat save is written only while loading
        // hats, when hat progress has been loaded.
        SaveBallsData();
        if (loading == ShopState.Hats)
            SaveHatsData();
    }

    /// <summary>
    /// Equips the selected item into the slot of the current tab and saves the id. Throws if
    /// nothing is selected, and does nothing in Lottery or NewItemPanel states except refresh the
    /// preview.
    /// </summary>
    private void EquipObject()
    {
        var item = shopPreview.SelectedItem;

        if (item == null)
        {
            throw new Exception("No item is selected, so it can't be equipped.");
        }

        switch (state)
        {
            case ShopState.Balls:
                EquippedBallId = item.id;

                menuPlayerPreview.SetBallPreview(GetBallIndexFromId(EquippedBallId));
                GameDataManager.PlayerPrefsSetInt("equippedBallID", EquippedBallId);

                break;
            case ShopState.Hats:
                EquippedHatId = item.id;
                menuPlayerPreview.SetHatPreview(GetHatIndexFromId(EquippedHatId));
                GameDataManager.PlayerPrefsSetInt("equippedHatID", EquippedHatId);

                break;
        }
        // Runs for both tabs, so the shop preview goes back to the equipped hat after a hat was
        // only being viewed.
        shopPlayerPreview.SetHatPreview(GetHatIndexFromId(EquippedHatId));
    }

    /// <summary>
    /// Id 0 serves as the empty hat slot; it counts as always unlocked and shows "No Hat" on the
    /// board.
    /// </summary>
    private void UnequipHat()
    {
        EquippedHatId = 0;
        menuPlayerPreview.SetHatPreview(GetHatIndexFromId(EquippedHatId));
        GameDataManager.PlayerPrefsSetInt("equippedHatID", EquippedHatId);
        // Consumed by the next UpdateBoard, which forces the "No Hat" label and resets the shop
        // preview's hat before clearing the flag.
        afterUnequip = true;
    }

    private bool IsObjectEquipped(int id)
    {
        switch (state)
        {
            case ShopState.Balls:
                return EquippedBallId == id;
            case ShopState.Hats:
                return EquippedHatId == id;
        }
        return false;
    }

    /// <summary>
    /// Set only by UnequipHat and cleared at the end of UpdateBoard.
    /// </summary>
    private bool afterUnequip = false;

    /// <summary>
    /// Target text for the ShowTxt coroutine; HideCommonUi empties it so the label is hidden.
    /// </summary>
    string currentObjectName = null;

    /// <summary>
    /// Refreshes the label and decides which of equip, unequip and the locked-item paddle is
    /// visible for the selected item.
    /// </summary>
    void UpdateBoard()
    {
        var item = shopPreview.SelectedItem;

        if (item == null)
        {
            return;
        }

        // Items not yet fully unlocked show ItemNameWithProgress instead of the plain name.
        currentObjectName = (item.IsUnlocked) ? item.itemName : item.ItemNameWithProgress;

        if (afterUnequip)
        {
            currentObjectName = "No Hat";
        }

        // Started and stopped by name, because Unity's StopCoroutine with a string stops only
        // coroutines started with that string. This restarts the text animation from the current
        // label.
        StopCoroutine("ShowTxt");
        StartCoroutine("ShowTxt");

        // An equipped ball cannot be removed, and neither can hat 0, so unequip appears only for a
        // real equipped hat.
        if (IsObjectEquipped(item.id))
        {
            buttonEquip.Hide();

            if (state == ShopState.Balls || (state == ShopState.Hats && item.id == 0))
            {
                buttonUnequip.Hide();
            }
            else
            {
                buttonUnequip.Show();
            }

            mainPreviewPaddle.Hide();
        }
        else if (IsObjectUnlocked(item.id))
        {
            // Unlocked but not equipped: only the equip button shows.
            buttonEquip.Show();
            buttonUnequip.Hide();
            mainPreviewPaddle.Hide();
        }
        else
        {
            buttonEquip.Hide();
            buttonUnequip.Hide();
            mainPreviewPaddle.Show();
        }

        // The hat preview is reset here after the board is updated, so the "No Hat" state shows on
        // the shop preview too.
        if (afterUnequip)
        {
            shopPlayerPreview.SetHatPreview(GetHatIndexFromId(EquippedHatId));
            afterUnequip = false;
        }
    }

    /// <summary>
    /// Redraws the dust amount and the ticket buttons; SetShopState calls it whenever the lottery
    /// tab opens.
    /// </summary>
    public void UpdateDustBar()
    {
        ticketButtons.UpdateDustAmount();
        ticketButtons.UpdateButtons();
    }

    /// <summary>
    /// Id 0 is unlocked in any state; other ids are checked against the list of the current tab.
    /// </summary>
    private bool IsObjectUnlocked(int id)
    {
        return id == 0 || IsObjectUnlocked(state, id);
    }

    /// <summary>
    /// Returns false for an id not in the list and for states other than Balls and Hats.
    /// </summary>
    private bool IsObjectUnlocked(ShopState objectType, int id)
    {
        switch (objectType)
        {
            case ShopState.Balls:
                return Balls.ContainsKey(id) && Balls[id].IsUnlocked;
            case ShopState.Hats:
                return Hats.ContainsKey(id) && Hats[id].IsUnlocked;
        }
        return false;
    }

    /// <summary>
    /// Reads the older per-item flag keys "ballUnlocked"+id and "hatUnlocked"+id, where 1 means
    /// unlocked. Id 0 is unlocked without a lookup.
    /// </summary>
    private bool IsObjectUnlockedLegacy(ShopState objectType, int id)
    {
        if (id == 0)
        {
            return true;
        }

        var unlockedInt = 0;

        switch (objectType)
        {
            case ShopState.Balls:
                unlockedInt = GameDataManager.PlayerPrefsGetInt("ballUnlocked" + id, 0);
                break;
            case ShopState.Hats:
                unlockedInt = GameDataManager.PlayerPrefsGetInt("hatUnlocked" + id, 0);
                break;
        }

        if (unlockedInt == 1)
        {
            Debug.LogError("Item with ID " + id + " is unlocked");
        }

        return unlockedInt == 1;
    }

    /// <summary>
    /// Grants all parts at once and saves only the list the item belongs to.
    /// </summary>
    private void UnlockObject(CosmeticItem item)
    {
        item.unlockedParts = item.NeededParts;

        switch (item.itemType)
        {
            case CosmeticItem.ItemType.Ball:
                SaveBallsData();
                break;
            case CosmeticItem.ItemType.Hat:
                SaveHatsData();
                break;
        }
    }

    /// <summary>
    /// Adds exactly one part and saves the item's list; ButtonRoll calls it only when the item is
    /// not yet unlocked.
    /// </summary>
    private void UnlockPart(CosmeticItem item)
    {
        item.unlockedParts++;

        switch (item.itemType)
        {
            case CosmeticItem.ItemType.Ball:
                SaveBallsData();
                break;
            case CosmeticItem.ItemType.Hat:
                SaveHatsData();
                break;
        }
    }

    /// <summary>
    /// Unlocks each listed ball, skipping id 0. An unknown id throws from GetBall, but balls before
    /// it have already been saved.
    /// </summary>
    public void UnlockBalls(int[] idArray)
    {
        for (var i = 0; i < idArray.Length; i++)
        {
            if (idArray[i] == 0)
                continue;

            UnlockObject(GetBall(idArray[i]));
        }
    }

    public void UnlockHats(int[] idArray)
    {
        for (var i = 0; i < idArray.Length; i++)
        {
            if (idArray[i] == 0)
                continue;

            UnlockObject(GetHat(idArray[i]));
        }
    }

    [UsedImplicitly]
    public void ShopMainButtonPressed()
    {
    }

    /// <summary>
    /// Ignored while an animation holds lockInput; otherwise empties the hat slot and redraws the
    /// board.
    /// </summary>
    [UsedImplicitly]
    public void ButtonUnequipHat()
    {
        if (lockInput)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        UnequipHat();
        UpdateBoard();
    }

    /// <summary>
    /// Hats also get a jump animation on equip; balls equip without one.
    /// </summary>
    [UsedImplicitly]
    public void ButtonEquip()
    {
        if (lockInput)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

        switch (state)
        {
            case ShopState.Hats:
                rotateHat.Jump();
                break;
            case ShopState.Balls:
                break;
        }

        EquipObject();
        UpdateBoard();
    }

    /// <summary>
    /// Does nothing if the balls tab is already open. Otherwise it selects either the lottery's
    /// rolled item or the equipped ball before switching tabs.
    /// </summary>
    [UsedImplicitly]
    public void ShowBallsShop(bool showNewItem = false)
    {
        if (lockInput)
        {
            return;
        }

        if (state == ShopState.Balls)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        // The selection is made before SetShopState so that the preview's state change sees the
        // chosen item.
        shopPreview.SelectItem(showNewItem ? rolledItemPanel.RolledItem : Balls[EquippedBallId]);
        SetShopState(ShopState.Balls);
    }

    [UsedImplicitly]
    public void ShowHatsShop(bool showNewItem = false)
    {
        if (lockInput)
        {
            return;
        }

        if (state == ShopState.Hats)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        shopPreview.SelectItem(showNewItem ? rolledItemPanel.RolledItem : Hats[EquippedHatId]);
        SetShopState(ShopState.Hats);
    }

    /// <summary>
    /// Reopening the lottery while already in it is allowed only while the rolled item panel is
    /// open; the state reset then hides the panel.
    /// </summary>
    [UsedImplicitly]
    public void ShowLottery()
    {
        if (lockInput)
        {
            return;
        }

        if (state == ShopState.Lottery && !rolledItemPanel.IsVisible)
        {
            return;
        }

        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        SetShopState(ShopState.Lottery);
    }

    /// <summary>
    /// Blocked while a rolled item is on screen or the new item panel is up, so the reward view
    /// cannot be covered by the diamond shop.
    /// </summary>
    [UsedImplicitly]
    public void ShowDiamondShop()
    {
        if (lockInput)
        {
            return;
        }

        if (state == ShopState.Lottery && rolledItemPanel.IsVisible)
        {
            return;
        }

        if (state == ShopState.NewItemPanel)
        {
            return;
        }

        GameManager.Instance.ShowDiamondShop();
    }

    /// <summary>
    /// Clears the name label and hides equip, unequip and the rolled item panel; currentObjectName
    /// is emptied too so a later ShowTxt hides the label.
    /// </summary>
    private void HideCommonUi()
    {
        currentObjectName = string.Empty;
        objectName.text = string.Empty;
        objectName.gameObject.SetActive(false);
        buttonEquip.Hide();
        buttonUnequip.Hide();
        rolledItemPanel.Hide();
    }

    /// <summary>
    /// Switches tabs. NewItemPanel skips the board, sound and UI reset so that the rolled item
    /// stays visible over the lottery.
    /// </summary>
    private void SetShopState(ShopState shopState)
    {
        state = shopState;

        if (state != ShopState.NewItemPanel)
        {
            BoardManager.Instance.boards[(int)BoardManager.Board.shop].Show();
            SoundManager.Instance.Play(SoundManager.Sound.switchShopState);
            HideCommonUi();
        }

        shopPreview.SetState(shopState);

        if (state == ShopState.Lottery)
        {
            lotteryMachine.ResetTickets();
            UpdateDustBar();
            lotteryButtonHighligh.Show();
            ticketButtons.Show();
        }
        else
        {
            lotteryButtonHighligh.Hide();
            ticketButtons.Hide();
        }

        // Loops over indexes 0 and 1 only, the Balls and Hats tab buttons. buttonHighlights needs
        // at least two entries, and both are hidden in the lottery and new item states.
        for (var i = 0; i < (int) ShopState.Lottery; i++)
        {
            if (i == (int) shopState)
            {
                buttonHighlights[i].Show();
            }
            else
            {
                buttonHighlights[i].Hide();
            }
        }
    }

    /// <summary>
    /// Opens the shop on the lottery tab. It keeps the scene's current gradient so that Hide can
    /// put it back.
    /// </summary>
    public void Show()
    {
        isVisible = true;
        gameObject.SetActive(true);

        // Must run before SetBgGradientColors, or the shop colours would be saved as the ones to
        // restore.
        defaultColors[0] = SceneLookManager.Instance.GetBgGradientTopColor();
        defaultColors[1] = SceneLookManager.Instance.GetBgGradientBottomColor();
        SceneLookManager.Instance.SetBgGradientColors(backgroundColors[0], backgroundColors[1]);

        HideCommonUi();

        SetShopState(ShopState.Lottery);
        lotteryMachine.ResetTickets();

        shopPreview.Show();
        ticketButtons.Show();

        if (PluginManager.IsPluginManagerReady)
        {
            PluginManager.SetGameState(PMGameState.store);
        }
    }

    /// <summary>
    /// The isVisible guard keeps a second call from restoring colours captured for an earlier Show.
    /// </summary>
    public void Hide()
    {
        if (!isVisible)
        {
            return;
        }

        SceneLookManager.Instance.SetBgGradientColors(defaultColors[0], defaultColors[1]);

        // Cleared here because deactivating the object in the hide callback stops any running
        // animation coroutine before it could clear the lock itself.
        lockInput = false;
        shopPreview.Hide(() => { gameObject.SetActive(false); });
        isVisible = false;
        ticketButtons.Hide();
        rolledItemPanel.Hide();

        if (PluginManager.IsPluginManagerReady)
        {
            PluginManager.SetGameState(PMGameState.main_menu);
        }
    }

    /// <summary>
    /// Index into itemsContainer.balls of the equipped ball, in the form the preview objects take.
    /// </summary>
    public int GetCurrentBallIndex()
    {
        return GetBallIndexFromId(EquippedBallId);
    }

    public int GetCurrentHatIndex()
    {
        return GetHatIndexFromId(EquippedHatId);
    }

    /// <summary>
    /// Opens the rolled ball; blocked while another animation holds lockInput.
    /// </summary>
    public void OpenBall()
    {
        if (lockInput)
        {
            return;
        }

        StartCoroutine(OpenBallAnim());
    }

    

    /// <summary>
    /// Plays the roll already decided by ButtonRoll; input stays locked from start to end. Paid
    /// rolls first show a diamond transfer for 1.5 real-time seconds. Then 1.5 + 3.2 + 0.6 + 0.6
    /// scaled seconds pass before the closed ball is shown.
    /// </summary>
    private IEnumerator UseTicketAnim(int ticketType, CosmeticItem rolledItem, bool isFree, bool isItemNew)
    {
        lockInput = true;
        var waitHalf = new WaitForSeconds(0.6f);
        var targetPos = (ticketType == 0)
            ? ticketButtons.silverPriceText.transform.position
            : ticketButtons.goldPriceText.transform.position;

        // Free tickets skip the diamond animation and the spend sound.
        if (!isFree)
        {
            ParticlesManager.Instance.ShowDiamondsAnim(
                ParticlesManager.Instance.diamondsAnimTarget.position, targetPos, 100);
            yield return new WaitForSecondsRealtime(0.1f);
            SoundManager.Instance.Play(SoundManager.Sound.spendCoins);
            yield return new WaitForSecondsRealtime(1.4f);
        }

        ticketButtons.Hide();
        BoardManager.Instance.boards[(int)BoardManager.Board.shop].HideControls();


        if (ticketType == 0)
        {
            lotteryMachine.PlaySilverTicketAnim();
            lotteryMachine.HideGoldenTicketAnim();
        }
        else
        {
            lotteryMachine.PlayGoldTicketAnim();
            lotteryMachine.HideSilverTicketAnim();
        }

        // These waits use WaitForSeconds and so follow Time.timeScale, while the payment waits
        // above use real time.
        yield return new WaitForSeconds(1.5f);
        lotteryMachine.DisableTickets();
        lotteryMachine.PlayAnimRoll();
        yield return new WaitForSeconds(3.2f);
        lotteryMachine.PlayGetBallAnim(ticketType == 1);
        rolledItemPanel.SetObject(rolledItem, isItemNew);
        yield return waitHalf;
        lotteryMachine.HideMachineAnim();
        yield return waitHalf;
        rolledItemPanel.ShowClosedBall();
        lotteryMachine.PlayShakeBallAnim();
        // The closed ball is on screen now; OpenBall, guarded by this flag, starts the reveal.
        lockInput = false;
    }

    /// <summary>
    /// After the open animation, the shop moves to NewItemPanel, which leaves the board and lottery
    /// UI in place while the rolled item panel shows the item.
    /// </summary>
    private IEnumerator OpenBallAnim()
    {
        lockInput = true;

        lotteryMachine.PlayOpenBallAnim();
        yield return new WaitForSeconds(1.3f);
        SetShopState(ShopState.NewItemPanel);
        rolledItemPanel.ShowObject();

        yield return new WaitForSeconds(0.7f);
        lotteryMachine.ResetMachine();

        lockInput = false;
    }

    /// <summary>
    /// Treats each number from 0 to Balls.Count - 1 as an id and subtracts one at the end. Example:
    /// ids 0 to 4 with 0 and 2 unlocked gives total 2 and returns 1.
    /// </summary>
    public int GetUnlockedBallsCount()
    {
        var total = 0;

        for (var i = 0; i < Balls.Count; i++)
        {
            if (IsObjectUnlocked(ShopState.Balls, i))
            {
                total++;
            }
        }

        return total - 1;
    }

    /// <summary>
    /// Same counting as GetUnlockedBallsCount, over Hats.
    /// </summary>
    public int GetUnlockedHatsCount()
    {
        var total = 0;

        for (var i = 0; i < Hats.Count; i++)
        {
            if (IsObjectUnlocked(ShopState.Hats, i))
            {
                total++;
            }
        }

        return total - 1;
    }

    [Obsolete("This value is no longer updated")]
    public string LastUnlockedBallName()
    {
        return GameDataManager.PlayerPrefsGetString("LastUnlockedBallName", string.Empty);
    }

    [Obsolete("This value is no longer updated")]
    public string LastUnlockedHatName()
    {
        return GameDataManager.PlayerPrefsGetString("LastUnlockedHatName", string.Empty);
    }

    [Obsolete("Not used anymore - always returns 0")]
    public int TotalSpendForBalls()
    {
        return 0;
    }

    [Obsolete("Not used anymore - always returns 0")]
    public int TotalSpendForHats()
    {
        return 0;
    }

    /// <summary>
    /// Reads the equipped item directly, so it needs Initialize to have run.
    /// </summary>
    public string CurrentBallName()
    {
        return equippedBall.itemName;
    }

    public string CurrentHatName()
    {
        return equippedHat.itemName;
    }

    [Obsolete("Not used anymore - always returns 0")]
    public int GetAvailableBallsCount()
    {
        return 0;
    }

    [Obsolete("Not used anymore - always returns 0")]
    public int GetAvailableHatsCount()
    {
        return 0;
    }

    /// <summary>
    /// Checks only the silver price of 400 and ignores free tickets.
    /// </summary>
    public bool CanBuyTicket()
    {
        return MissionsManager.Instance.HasMoney(400);
    }

    /// <summary>
    /// Animates the name label: erases the current text one character per frame, then types
    /// currentObjectName one character every 0.05 real-time seconds. Example "Red" to "Blue": three
    /// frames of erasing, then four typing steps.
    /// </summary>
    IEnumerator ShowTxt()
    {
        if (!objectName.gameObject.activeSelf)
        {
            objectName.gameObject.SetActive(true);
        }
        
        // Skips the animation when the label already shows the target text.
        if (currentObjectName == objectName.text)
        {
            yield break;
        }
        
        var sb = new StringBuilder(64);
        sb.Append(objectName.text);

        while (sb.Length > 0)
        {
            sb.Remove(sb.Length - 1, 1);
            objectName.text = sb.ToString();
            yield return null;
        }

        // An empty target leaves the label hidden once the old text has been erased.
        if (string.IsNullOrEmpty(currentObjectName))
        {
            objectName.gameObject.SetActive(false);
            yield break;
        }

        var wait = new WaitForSecondsRealtime(0.05f);

        for (var i = 0; i < currentObjectName.Length; i++)
        {
            sb.Append(currentObjectName[i]);
            objectName.text = sb.ToString();
            yield return wait;
        }

        objectName.text = currentObjectName;
    }

    /// <summary>
    /// Wraps the record list in an object, because JsonUtility cannot serialize a bare list at top
    /// level.
    /// </summary>
    [Serializable]
    private class CosmeticItemSaveData
    {
        public List<CosmeticItem.PrefsRecord> data;

        public CosmeticItemSaveData()
        {
            data = new List<CosmeticItem.PrefsRecord>();
        }
    }

    /// <summary>
    /// Set for the length of the roll and open animations and by LockInput; every button handler
    /// returns early while it is true.
    /// </summary>
    bool lockInput;

    /// <summary>
    /// Lets other code block or release the shop's input, using the same flag as the animations.
    /// </summary>
    public void LockInput(bool value)
    {
        lockInput = value;
    }
}
