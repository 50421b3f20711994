/*
 * Drives a collectible on a child object whose parent holds the Rigidbody, and that parent is what
 * gets deactivated and pooled. Each enable resets the lifetime and target flag, locks horizontal
 * movement and pushes the body down, and keys point the arrow at themselves. After SetTarget,
 * FixedUpdate pulls the body toward the player. Touching the player applies the effect for the
 * item's type, then adds score and returns the parent to the pool. An expired lifetime only
 * deactivates the parent.
 */
using UnityEngine;
public class Item : GameAssets, IPoolable
{
    [Header("Item Settings")]
    public bool disableTimer;
    [SerializeField] float itemLifeTime = 10f;
    [SerializeField] float itemForceDown = 10f;
    [SerializeField] ItemTypeData itemData;
    bool hasTarget;
    Rigidbody rb;
    int currentCash;
    float itemLifeTimer;
    public GameObject[] cashModels = new GameObject[3];

    public event System.Action OnReturnedToPool;

    void Awake()
    {
        // Requires a parent with a Rigidbody, because every later physics call goes through rb.
        rb = transform.parent.GetComponent<Rigidbody>();
    }

    void OnEnable()
    {
        itemLifeTimer = itemLifeTime;
        hasTarget = false;
        // Only Y stays free, so the item can fall but not drift until SetTarget lifts the position
        // locks.
        rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
        // The push is added to the body's existing velocity rather than replacing it.
        rb.velocity += Vector3.down * itemForceDown;
        if (itemData.type == ItemType.Key)
            _arrowPointer.SetTarget(transform, true);
    }

    void Update()
    {
        LifeTime();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            if (itemData.type == ItemType.Key)
                _arrowPointer.SetTarget(_levelGenerator.DoorForPlayerToGetTo(), false);

            GivePlayerItem();
        }
    }

    void FixedUpdate()
    {
        if (!hasTarget)
            return;

        Vector3 dir = (playerPosition - transform.position).normalized;
        float speed = _gameManager.gameSettings.magnetSpeedBase;

        // Speed is magnetSpeedBase times MagnetLevel: base 5 at level 2 gives 10 units per second,
        // and level 0 leaves the item still.
        rb.velocity = dir * speed * _upgradeManager.MagnetLevel;
    }

    int GeneratedCashAmount()
    {
        return _itemManager.GenerateCashDropValue();
    }

    int GeneratedCashAmountByIndex(int index)
    {
        return _itemManager.GenerateCashDropValue(index);
    }

    public void SetCashAmountItem()
    {
        currentCash = GeneratedCashAmount();

        if (cashModels.Length < 1)
            return;

        // Below 100 the item shows model 0, from 100 to 249 model 1, and from 250 up model 2. For
        // example, 180 shows only cashModels[1].
        int index = 0;

        if (currentCash >= 100 && currentCash < 250)
            index = 1;
        else if (currentCash >= 250)
            index = 2;

        for (int i = 0; i < cashModels.Length; i++)
        {
            if (i == index)
                cashModels[i].SetActive(true);
            else
                cashModels[i].SetActive(false);
        }
    }

    void LifeTime()
    {
        if (!itemActive || disableTimer)
            return;

        itemLifeTimer -= deltaTime;
        // Clamping to zero lets the exact equality check below fire once the timer runs out.
        itemLifeTimer = Mathf.Clamp(itemLifeTimer, 0, itemLifeTime);

        if (itemLifeTimer == 0)
        {
            thisObject.SetActive(false);
        }
    }

    void GivePlayerItem()
    {
        ItemType type = itemData.type;
        Color color = Color.white;
        // Any type whose underlying value is above zero pops by default. Cash overrides this and
        // pops only above 1000.
        bool itempop = (type > 0);

        switch (type)
        {
            case ItemType.Cash:
                color = Color.yellow;
                itempop = (currentCash > 1000);
                _playerStats.AddPlayerCash(currentCash);
                currentCash = 0;
                break;
            case ItemType.SuperCash:
                color = Color.yellow;
                // Draws drop index 6 or 7.
                currentCash = GeneratedCashAmountByIndex(RandomIntRange(6, 8));
                _playerStats.AddPlayerCash(currentCash);
                currentCash = 0;
                break;
            case ItemType.Key:
                color = Color.cyan;
                _levelGenerator.OnKeyCollected();
                break;
            case ItemType.Frenzy:
                _audioManager.PlaySoundFX(SFXType.ItemPickup, "SOUND");
                _upgradeManager.SetPowerActive(PowerType.Frenzy, true);
                color = Color.blue;
                break;
            case ItemType.Multiplier:
                _upgradeManager.SetPowerActive(PowerType.Multiplier, true);
                color = Color.magenta;
                break;
            case ItemType.Nuke:
                _upgradeManager.SetPowerActive(PowerType.Nuke, true);
                color = Color.red;
                break;
            case ItemType.Time:
                _upgradeManager.SetPowerActive(PowerType.Time, true);
                color = Color.green;
                break;
        }

        if (type == ItemType.Key)
            _audioManager.PlaySoundFX(SFXType.ItemPickupKey, "SOUND");
        else
            _audioManager.PlaySoundFX(SFXType.ItemPickup, "SOUND");

        if (type != ItemType.None)
            _playerStats.SetFlashActive(color);

        if (itempop)
            _itemPop.SetItemPop(type, color);

        _playerStats.AddPlayerScore(itemData.score);

        _poolManager.ReparentItemIntoPool(thisObject, type);
    }

    /// <summary>
    /// Raises OnReturnedToPool before reparenting, so subscribers run while the object is still in
    /// place.
    /// </summary>
    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();
        _poolManager.ReparentItemIntoPool(thisObject, itemData.type);
    }

    public void SetTarget()
    {
        hasTarget = true;
        rb.constraints = RigidbodyConstraints.FreezeRotation;
    }

    GameObject thisObject => transform.parent.gameObject;
    bool itemActive => gameObject.activeInHierarchy;
}
