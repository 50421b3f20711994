/*
 * Runs a three-slot upgrade shop. AssignItemsToStore fills the slots, either with the types passed
 * in or by weighted random rolls over itemWeights, places pooled display objects on the shelves
 * and builds the per-slot data. Each frame while the game is ready, Update checks the buy button
 * and then opens or closes the pop-up depending on whether the player stands inside a display
 * collider; that check also sets itemWindowIndex. Buying spends cash, or, when the item can't be
 * afforded, runs a rewarded break whose callback grants the item for free. A purchase raises the
 * level through the upgrade manager, marks the slot as bought and adjusts the roll weights, and
 * once three upgrades in a group are owned it zeroes the weights of the rest of that group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Components;
using System.Linq;

public class StoreManager : GameAssets
{
    internal static StoreManager instance;

    /// <summary>
    /// Lazy singleton: the first read finds a StoreManager in the scene and caches it in instance
    /// for later reads.
    /// </summary>
    public static StoreManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = UnityEngine.Object.FindObjectOfType<StoreManager>();
            }
            return instance;
        }
    }
    #region Assignments
    [Header("Assignments")]
    public PopUp itemUIAssets;
    [SerializeField] private RectTransform itemPopUpWindow;
    #endregion
    #region StoreTypes
    /// <summary>
    /// Full catalogue of store entries, indexed by an upgrade type's integer value in
    /// SetupItemsToStore; AssignItemsToStore also takes the starting roll weights from it.
    /// </summary>
    [SerializeField] private List<StoreTypeData> storeTypeDatas =
        new List<StoreTypeData>();
    #endregion
    #region StoreSlots
    /// <summary>
    /// slotPurchased holds one flag per slot. A flag is set when its slot is bought and cleared by
    /// SetupItemsToStore and Reset; a bought slot can't be bought again and shows "Purchased!".
    /// </summary>
    [Space]
    [Header("Store Slot Objects")]
    public bool[] slotPurchased = new bool[3];
    /// <summary>
    /// Upgrade type shown in each of the three slots; slot order is shared with storeObjects,
    /// storeData and the shop's display positions.
    /// </summary>
    public UpgradeType[] storeItemTypes = new UpgradeType[3];
    #endregion
    /// <summary>
    /// Pooled display objects currently on the shelves; they are returned to the pool at the start
    /// of the next assignment.
    /// </summary>
    [SerializeField] private List<GameObject> storeObjects =
        new List<GameObject>(3);

    /// <summary>
    /// One catalogue entry per slot, so storeData[i] holds the price list, increase, sprite and
    /// localized texts for storeItemTypes[i].
    /// </summary>
    [SerializeField] private List<StoreTypeData> storeData =
        new List<StoreTypeData>(3);
    #region Weights
    [Space]
    [Header("Object Weights")]
    public int _totalWeight = 0;
    /// <summary>
    /// Roll weight per upgrade type, indexed by the type's integer value. It is filled from
    /// storeTypeDatas only while empty, raised on purchase, and set to 0 for capped or excluded
    /// types.
    /// </summary>
    [SerializeField] private List<int> itemWeights = new List<int>();
    /// <summary>
    /// Guards the sum of itemWeights into _totalWeight until the next randomized assignment.
    /// </summary>
    [System.NonSerialized] private bool isInitialized = false;
    #endregion

    /// <summary>
    /// CheckInput runs before OpenStore, so a buy press uses the itemWindowIndex left by the
    /// previous frame's PlayerInStore check.
    /// </summary>
    private void Update()
    {
        if (!_gameManager.IsGameReady)
            return;

        CheckInput();
        OpenStore(PlayerInStore);
        PositionStorePopupWindow();
    }

    /// <summary>
    /// Animation components of the shelved objects, collected in storeObjects order; PurchaseItem
    /// lowers the entry at the bought slot's index.
    /// </summary>
    private List<StoreItemAnimation> storeItemAnimations =
        new List<StoreItemAnimation>();
    /// <summary>
    /// Slot the player currently stands in, or -1 when the player is in none; it is written as a
    /// side effect of reading PlayerInStore.
    /// </summary>
    int itemWindowIndex = -1;
    private bool storeOpen;
    /// <summary>
    /// Set by CheckPlayerUpgradeLimit once both groups hold three owned types; after that, types at
    /// level 0 can no longer be bought or rewarded through the non-unique path.
    /// </summary>
    private bool upgradesMaxedOut = false;
    private const string maxedOut = "MaxedOut!";
    private const string purchased = "Purchased!";


    public void Reset()
    {
        _totalWeight = 0;
        itemWindowIndex = -1;
        upgradesMaxedOut = false;
        isInitialized = false;

        // With itemWeights empty, the next randomized AssignItemsToStore refills it from
        // storeTypeDatas, dropping the raises and zeroes from earlier purchases.
        itemWeights.Clear();
        storeData.Clear();
        storeObjects.Clear();

        for (int i = 0; i < slotPurchased.Length; i++)
        {
            slotPurchased[i] = false;
        }

        if (storeItemAnimations.Count > 0)
        {
            for (int i = 0; i < storeItemAnimations.Count; i++)
            {
                storeItemAnimations[i].Reset();
            }
            storeItemAnimations.Clear();
        }
        // Setting storeOpen to true first makes OpenStore(false) take its closing branch, so the
        // window and the cursor are hidden whatever state they were in before.
        storeOpen = true;
        OpenStore(false);
    }
    /// <summary>
    /// Acts only on a change of state, so the every-frame call from Update does not toggle the
    /// window or rebuild the UI each frame.
    /// </summary>
    private void OpenStore(bool active)
    {
        if (active && !storeOpen)
        {
            ActivateItemPop(true);
        }
        else if (!active && storeOpen)
        {
            ActivateItemPop(false);
        }
    }
    /// <summary>
    /// Off mobile, the cursor is shown while the pop-up is open and hidden when it closes; the
    /// contents are refreshed only when it opens.
    /// </summary>
    private void ActivateItemPop(bool active)
    {
        storeOpen = active;
        itemPopUpWindow.gameObject.SetActive(storeOpen);
        if (!MobileActive)
        {
            if (!active)
            {
                _gameManager.SetMouseVisible(false);
            }
            else
            {
                _gameManager.SetMouseVisible(true);
            }
        }
        if (!active)
            return;

        UpdateItemPopUI();
    }

    /// <summary>
    /// Shows button 0 when the current slot is affordable and button 1 otherwise. On mobile it uses
    /// MobileButtons and hides every KeyButton; elsewhere it does the reverse.
    /// </summary>
    private void UpdateMobileButtons()
    {
        int buttonActiveIndex = CanPurchase ? 0 : 1;

        if (MobileActive)
        {
            for (int i = 0; i < itemUIAssets.MobileButtons.Length; i++)
            {
                if (buttonActiveIndex == i)
                {
                    itemUIAssets.MobileButtons[i].SetActive(true);
                }
                else
                {
                    itemUIAssets.MobileButtons[i].SetActive(false);
                }
            }

            for (int i = 0; i < itemUIAssets.MobileButtons.Length; i++)
            {
                itemUIAssets.KeyButtons[i].SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < itemUIAssets.MobileButtons.Length; i++)
            {
                if (buttonActiveIndex == i)
                {
                    itemUIAssets.KeyButtons[i].SetActive(true);
                }
                else
                {
                    itemUIAssets.KeyButtons[i].SetActive(false);
                }
            }

            for (int i = 0; i < itemUIAssets.MobileButtons.Length; i++)
            {
                itemUIAssets.MobileButtons[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Needs itemWindowIndex to be a valid slot, which holds both when the window opens and after a
    /// purchase.
    /// </summary>
    private void UpdateItemPopUI()
    {
        UpdateMobileButtons();

        int windowIndex = itemWindowIndex;
        UpgradeType upgradeType = storeItemTypes[windowIndex];
        int currentItemLevel =
            _upgradeManager.UpgradeLevel(upgradeType);

        int levelCap =
            _upgradeManager.UpgradeLevelCap(upgradeType);
        bool isCapped = currentItemLevel == levelCap;

        int increase =
            storeData[windowIndex].increase;

        // Types with an integer value above 11 cost the base price plus increase for each level
        // owned; the other types read a per-level price list. Example: price[0] 100, increase 25
        // and level 2 give 150, while a lower type at level 1 shows price[1].
        int price = (int)upgradeType > 11 ?
            storeData[windowIndex].price[0] + (increase * currentItemLevel)
            : storeData[windowIndex].price[currentItemLevel];

        // The pop-up always shows Armor at its base price, price[0], whatever its level.
        if (upgradeType == UpgradeType.Armor)
        {
            price = storeData[windowIndex].price[0];
        }

        string displayPrice =
            slotPurchased[windowIndex] ?
            purchased : "$" + price;

        // At the cap, the "MaxedOut!" label replaces both the price and "Purchased!".
        if (isCapped)
        {
            displayPrice = maxedOut;
        }

        itemUIAssets.price.text = displayPrice;
        itemUIAssets.icon.sprite = storeData[windowIndex].sprite;

        itemUIAssets.name.StringReference =
            storeData[windowIndex].localizedName;
        itemUIAssets.discription.StringReference =
            storeData[windowIndex].localizedDiscription;
    }
    private void PositionStorePopupWindow()
    {
        bool shopActive = itemPopUpWindow.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Tests the player position against each display's collider bounds and stores the first
    /// matching slot in itemWindowIndex. It returns false for a bought slot but still leaves the
    /// index set, and it resets the index to -1 when no display contains the player.
    /// </summary>
    private bool CheckPlayerInStore()
    {
        for (int i = 0; i < _shopDisplay.itemDisplayPositions.Length; i++)
        {
            if (_shopDisplay.itemDisplayPositions[i].TryGetComponent
                <Collider>(out Collider display))
            {
                if (display.bounds.Contains(playerPosition))
                {
                    itemWindowIndex = i;

                    if (slotPurchased[itemWindowIndex])
                    {
                        return false;
                    }

                    return true;
                }
            }
        }
        itemWindowIndex = -1;
        return false;
    }

    private void CheckInput()
    {
        if (inputPlayer.GetButtonDown("Buy"))
        {
            BuyItem();
        }
    }

    /// <summary>
    /// Uses the same price formula as PurchaseItem and compares it with the player's cash; with no
    /// slot selected it returns false.
    /// </summary>
    public bool IsBuyable()
    {
        if (itemWindowIndex < 0)
            return false;

        int windowIndex = itemWindowIndex;

        int increase =
            storeData[windowIndex].increase;

        UpgradeType upgradeType = storeItemTypes[windowIndex];

        int currentItemLevel =
            _upgradeManager.UpgradeLevel(upgradeType);

        int price = (int)upgradeType > 11 ?
            storeData[windowIndex].price[0] + (increase * currentItemLevel)
            : storeData[windowIndex].price[currentItemLevel];

        return _playerStats.statData.cash >= price;
    }

    /// <summary>
    /// When the slot can't be paid for, which includes having no slot selected, the press starts
    /// the rewarded flow instead of a purchase.
    /// </summary>
    public void BuyItem()
    {
        if (!CanPurchase)
        {
            RewardItem();
            return;
        }

        PurchaseItem(false);
    }
    /// <summary>
    /// Repeats PurchaseItem's early exits before any break is shown, so none is offered for a
    /// closed store, a bought slot, a capped upgrade or a new type after the limit.
    /// </summary>
    private void RewardItem()
    {
        if (!storeOpen)
            return;

        int windowIndex = itemWindowIndex;

        if (slotPurchased[windowIndex])
            return;

        UpgradeType upgradeType = storeItemTypes[windowIndex];

        int currentItemLevel =
            _upgradeManager.UpgradeLevel(upgradeType);

        int levelCap =
            _upgradeManager.UpgradeLevelCap(upgradeType);

        if (currentItemLevel == levelCap)
        {
            _audioManager.PlaySoundFX
                (SFXType.VO_UpgradeMax, "SOUND", false,
                128, 1f, 1f);
            return;
        }

        if (currentItemLevel == 0)
        {
            if (upgradesMaxedOut)
            {
                Debug.Log("Player has maxed out upgrade limit.");
                return;
            }
        }

        PokiUnitySDK.Instance.gameplayStop();

        if (!PokiUnitySDK.Instance.adblocked)
        {
            // The game is frozen at timeScale 0 with the cursor shown while the break plays;
            // rewardedBreakComplete sets timeScale back to 1.
            Time.timeScale = 0f;
            _gameManager.SetMouseVisible(true);
            PokiUnitySDK.Instance.rewardedBreakCallBack =
            new PokiUnitySDK.RewardedBreakDelegate(rewardedBreakComplete);
            PokiUnitySDK.Instance.rewardedBreak();
        }
        else
        {
            // When the SDK reports adblocked, the callback runs at once with true, so the item is
            // granted without a break.
            rewardedBreakComplete(true);
        }
    }

    /// <summary>
    /// Always resumes gameplay and time, and buys the item for free only when withReward is true.
    /// </summary>
    void rewardedBreakComplete(bool withReward)
    {
        PokiUnitySDK.Instance.gameplayStart();
        Time.timeScale = 1f;

        Debug.Log("Rewarded break finished, should i get a reward:" +
            withReward);

        if (!withReward)
            return;

        PurchaseItem(withReward);
    }   

    /// <summary>
    /// isReward skips both the cash check and the cash removal; the cursor is hidden before any
    /// early return.
    /// </summary>
    private void PurchaseItem(bool isReward)
    {
        _gameManager.SetMouseVisible(false);

        if (!storeOpen)
            return;

        int windowIndex = itemWindowIndex;

        if (slotPurchased[windowIndex])
            return;

        UpgradeType upgradeType = storeItemTypes[windowIndex];

        int typeValue = (int)upgradeType;

        int currentItemLevel =
            _upgradeManager.UpgradeLevel(upgradeType);

        int levelCap =
            _upgradeManager.UpgradeLevelCap(upgradeType);

        if (currentItemLevel == levelCap)
        {
            _audioManager.PlaySoundFX
                (SFXType.VO_UpgradeMax, "SOUND", false,
                128, 1f, 1f);
            return;
        }

        //Give Unique Item Upgrades
        if (typeValue > 11)
        {
            // In this branch the price always rises with the level, and neither the roll weights
            // nor the upgrade limit are changed.
            int increase =
                storeData[windowIndex].increase;

            int price =
                storeData[windowIndex].price[0] +
                (increase * currentItemLevel);

            if (_playerStats.statData.cash < price && !isReward)
            {
                _audioManager.PlaySoundFX
                    (SFXType.VO_Expensive, "SOUND", false,
                    128, 1f, 1f);
                return;
            }

            // Only values 12 to 17 add an upgrade; each case passes the matching type to
            // AddUpgrade.
            switch (typeValue)
            {
                case int i when (typeValue == 12):
                    _upgradeManager.AddUpgrade(UpgradeType.Armor);
                    break;
                case int i when (typeValue == 13):
                    _upgradeManager.AddUpgrade(UpgradeType.MoveSpeed);
                    break;
                case int i when (typeValue == 14):
                    _upgradeManager.AddUpgrade(UpgradeType.ActionSpeed);
                    break;
                case int i when (typeValue == 15):
                    _upgradeManager.AddUpgrade(UpgradeType.MaxDamage);
                    break;
                case int i when (typeValue == 16):
                    _upgradeManager.AddUpgrade(UpgradeType.AmmoClip);
                    break;
                case int i when (typeValue == 17):
                    _upgradeManager.AddUpgrade(UpgradeType.Magnet);
                    break;
            }

            _audioManager.PlaySoundFX
                (SFXType.ItemPurchased, "SOUND", false,
                128, 1f, 1f);

            // The slot is marked bought before the refresh, so the pop-up shows "Purchased!"
            // unless the upgrade has just reached its cap.
            slotPurchased[windowIndex] = true;
            storeItemAnimations[windowIndex].LowerObject();

            if(!isReward)
                _playerStats.RemovePlayerCash(price);

            _playerStats.SetFlashActive(Color.yellow);

            UpdateItemPopUI();
            return;
        }

        // Once upgradesMaxedOut is set, types not yet owned can't be bought, while types already
        // owned can still be levelled.
        if (currentItemLevel == 0)
        {
            if (upgradesMaxedOut)
            {
                Debug.Log("Player has maxed out upgrade limit.");
                return;
            }
        }
        // currentItemLevel indexes the price list, so the list needs an entry for every level
        // below the cap.
        int levelPrice = storeData[windowIndex].price[currentItemLevel];

        if (_playerStats.statData.cash < levelPrice && !isReward)
        {
            _audioManager.PlaySoundFX
                (SFXType.VO_Expensive, "SOUND", false,
                128, 1f, 1f);
            return;
        }

        _upgradeManager.AddUpgrade(upgradeType);


        // A bought type's weight grows by the game setting, making it likelier in later rolls, and
        // drops to 0 when the new level reaches the cap. Example: weight 10 with an increase of 5
        // becomes 15 at level 2 of cap 3, and 0 at level 3.
        int increasedWeight =
            (itemWeights[typeValue]
            + _gameManager.gameSettings.itemWeightIncrease);

        // The level is read again after AddUpgrade, so the cap test uses the level just reached.
        currentItemLevel =
            _upgradeManager.UpgradeLevel(upgradeType);

        itemWeights[typeValue] =
            currentItemLevel >= levelCap ? 0 : increasedWeight;

        _audioManager.PlaySoundFX
            (SFXType.ItemPurchased, "SOUND", false,
                128, 1f, 1f);

        slotPurchased[windowIndex] = true;
        storeItemAnimations[windowIndex].LowerObject();

        if (!isReward)
            _playerStats.RemovePlayerCash(levelPrice);

        _playerStats.SetFlashActive(Color.yellow);

        UpdateItemPopUI();
        // This runs after the weight update, so a type the limit excludes has its raised weight
        // overwritten with 0.
        CheckPlayerUpgradeLimit(_gameManager.gameSettings.upgradeLimit);
    }
    /// <summary>
    /// Rebuilds storeData from the catalogue for each slot's type and clears the bought flags; it
    /// runs last in AssignItemsToStore, once storeItemTypes is final.
    /// </summary>
    private void SetupItemsToStore()
    {
        if (storeData.Count > 0)
            storeData.Clear();

        for (int i = 0; i < 3; i++)
        {
            slotPurchased[i] = false;
            storeData.Add(storeTypeDatas[(int)storeItemTypes[i]]);
        }
    }
    /// <summary>
    /// _totalWeight is computed once per randomized assignment, which clears isInitialized first.
    /// </summary>
    private void Initialize()
    {
        if (!isInitialized)
        {
            _totalWeight = itemWeights.Sum(item => item);
            isInitialized = true;
        }
    }

    /// <summary>
    /// Scans indexes 0 to 5 and 6 to 11 separately, collecting up to limit owned types in each.
    /// When a group has exactly three, every other type in that group gets weight 0. Example: owned
    /// types at 0, 2 and 5 zero the weights of 1, 3 and 4. upgradesMaxedOut becomes true only when
    /// both groups have three.
    /// </summary>
    private void CheckPlayerUpgradeLimit(int limit = 3)
    {
        bool meleeUpgradesMaxed = false;
        int mUpgradeCount = 0;
        List<int> meleeUpgrades = new List<int>(3);

        for (int i = 0; i < 6; i++)
        {
            if (mUpgradeCount >= limit)
                break;

            if (_upgradeManager.upgrades[i].level > 0)
            {
                meleeUpgrades.Add(i);
                mUpgradeCount++;
            }
        }

        if (meleeUpgrades.Count == 3)
        {
            for (int i = 0; i < 6; i++)
            {
                if (i != meleeUpgrades[0] &&
                    i != meleeUpgrades[1] &&
                    i != meleeUpgrades[2])
                {
                    itemWeights[i] = 0;
                }
            }
            meleeUpgradesMaxed = true;
            Debug.Log("All other melee upgrades removed from pool.");
        }
        else
        {
            Debug.Log("Melee upgrades are less than limit.");
        }

        bool gunUpgradesMaxed = false;
        int gunUpgradeCount = 0;
        List<int> gunUpgrades = new List<int>(3);

        for (int i = 6; i < 12; i++)
        {
            if (gunUpgradeCount >= limit)
                break;

            if (_upgradeManager.upgrades[i].level > 0)
            {
                gunUpgrades.Add(i);
                gunUpgradeCount++;
            }
        }

        if (gunUpgrades.Count == 3)
        {
            for (int i = 6; i < 12; i++)
            {
                if (i != gunUpgrades[0] &&
                    i != gunUpgrades[1] &&
                    i != gunUpgrades[2])
                {
                    itemWeights[i] = 0;
                }
            }
            gunUpgradesMaxed = true;
            Debug.Log("All other gun upgrades removed from pool.");
        }
        else
        {
            Debug.Log("Gun upgrades are less than limit.");
        }

        upgradesMaxedOut = meleeUpgradesMaxed && gunUpgradesMaxed;
    }


    /// <summary>
    /// Maps indexes 0 to 17 onto the types that the catalogue and weight lists are indexed by; any
    /// other index falls back to Instagib.
    /// </summary>
    public UpgradeType GetUpgradeTypebyIndex(int index)
    {
        switch (index)
        {
            case int i when (index == 0):
                return UpgradeType.Instagib;
            case int i when (index == 1):
                return UpgradeType.DoubleStrike;
            case int i when (index == 2):
                return UpgradeType.ComboKing;
            case int i when (index == 3):
                return UpgradeType.Homerun;
            case int i when (index == 4):
                return UpgradeType.Baseballs;
            case int i when (index == 5):
                return UpgradeType.Energize;
            case int i when (index == 6):
                return UpgradeType.BurstFire;
            case int i when (index == 7):
                return UpgradeType.BouncingBullets;
            case int i when (index == 8):
                return UpgradeType.MeteorBullets;
            case int i when (index == 9):
                return UpgradeType.PowerShot;
            case int i when (index == 10):
                return UpgradeType.SuperCharge;
            case int i when (index == 11):
                return UpgradeType.StickyGrenades;
            case int i when (index == 12):
                return UpgradeType.Armor;
            case int i when (index == 13):
                return UpgradeType.MoveSpeed;
            case int i when (index == 14):
                return UpgradeType.ActionSpeed;
            case int i when (index == 15):
                return UpgradeType.MaxDamage;
            case int i when (index == 16):
                return UpgradeType.AmmoClip;
            case int i when (index == 17):
                return UpgradeType.Magnet;
        }
        return UpgradeType.Instagib;
    }

    GameObject GatherPooledObjects(UpgradeType type)
    {
        return _poolManager.GetPooledStoreObjectByType(type);
    }

    /// <summary>
    /// Weighted roll: walks the weights, subtracting each from value until one covers it. For
    /// example, weights {5,0,3} with value 7: index 0 fails (5 &lt;= 7), value becomes 2, index 1
    /// is skipped for being 0, and index 2 is picked (3 &gt; 2). When nothing is picked it recurses
    /// and rolls again.
    /// </summary>
    public int GetRandomItemIndex()
    {
        Initialize();

        int value = RandomIntRange(0, _totalWeight);

        for (int i = 0; i < itemWeights.Count; i++)
        {
            if (itemWeights[i] > value && itemWeights[i] > 0)
            {
                return i;
            }
            value -= itemWeights[i];
        }

        return GetRandomItemIndex();
    }
    public void AssignItemsToStore(
        UpgradeType item1 = UpgradeType.Instagib,
        UpgradeType item2 = UpgradeType.Instagib,
        UpgradeType item3 = UpgradeType.Instagib,
        bool randomize = false)
    {
        // Old shelf objects go back to the pool under the types they were taken for, which is why
        // this happens before storeItemTypes is overwritten.
        if (storeObjects.Count > 0)
        {
            //Reparent Objects
            for (int i = 0; i < storeObjects.Count; i++)
            {
                _poolManager.ReparentStoreObjectIntoPool
                    (storeObjects[i], storeItemTypes[i], false);
            }
            storeObjects.Clear();
        }

        storeItemTypes[0] = item1;
        storeItemTypes[1] = item2;
        storeItemTypes[2] = item3;

        // With randomize set, rolled types replace the three types passed in.
        if (randomize)
        {
            // Weights are loaded only while the list is empty, so changes made by purchases carry
            // over between restocks until Reset clears them.
            if (itemWeights.Count < 1)
            {
                foreach (var item in storeTypeDatas)
                {
                    itemWeights.Add(item.weight);
                }
            }
            // Buying and the upgrade limit change the weights, so the total is summed again.
            isInitialized = false;

            int tries = 1000;

            HashSet<int> itemIndexes = new HashSet<int>();
            // Collects three distinct indexes. Rolling stops after 1000 tries if too few types
            // still have weight.
            while (itemIndexes.Count < 3)
            {
                int index = GetRandomItemIndex();

                itemIndexes.Add(index);
                tries -= 1;
                if (tries < 1)
                {
                    Debug.LogError
                        ("Cannot generate any unique numbers, breaking.");
                    break;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                // HashSet enumeration order decides which slot each index takes.
                int[] items = itemIndexes.ToArray();
                storeItemTypes[i] = GetUpgradeTypebyIndex(items[i]);
            }
        }

        // Takes one pooled object per slot, in slot order.
        for (int i = 0; i < storeItemTypes.Length; i++)
        {
            storeObjects.Add(GatherPooledObjects(storeItemTypes[i]));
        }

        // Animations from the previous stock are reset and dropped before the new stock's
        // animations are gathered.
        if (storeItemAnimations.Count > 0)
        {
            for (int i = 0; i < storeItemAnimations.Count; i++)
            {
                storeItemAnimations[i].Reset();
            }
            storeItemAnimations.Clear();
        }

        // Each object moves to the display position matching its own index in storeObjects, and is
        // then shown.
        foreach (var item in storeObjects)
        {
            item.transform.position =
                _shopDisplay.itemDisplayPositions[storeObjects.IndexOf(item)].position;
            item.SetActive(true);

            if (item.TryGetComponent<StoreItemAnimation>(out var anim))
            {
                storeItemAnimations.Add(anim);
            }
        }

        SetupItemsToStore();
    }

    #region Property
    /// <summary>
    /// Both are computed on each read, and reading PlayerInStore rewrites itemWindowIndex.
    /// </summary>
    bool CanPurchase => IsBuyable();
    public bool PlayerInStore => CheckPlayerInStore();
    #endregion
    #region ItemUI
    /// <summary>
    /// UI references for the item pop-up; UpdateMobileButtons switches MobileButtons and KeyButtons
    /// by index.
    /// </summary>
    [System.Serializable]
    public struct PopUp
    {
        public Image icon;
        public LocalizeStringEvent name;
        public Text price;
        public LocalizeStringEvent discription;
        public GameObject[] MobileButtons;
        public GameObject[] KeyButtons;
    }
    #endregion
}
