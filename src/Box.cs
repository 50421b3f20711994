/*
 * Breakable pooled box with health, a damage tint, an optional item drop and a timed return to its
 * pool. Awake resets the box, and OnEnable loads health, score, scale and colors from boxData
 * before resetting physics and visuals. Hits go through OnAttackedHandler to UpdateBoxDamage,
 * which tints toward red and calls BreakBox at zero health. BreakBox hides the mesh, freezes
 * physics, spawns the assigned item, adds stats and score, shows particles and sets isBroken.
 * While isBroken is set, BoxTimer counts boxLifeTimer down in Update and then raises
 * OnReturnedToPool before reparenting into the pool.
 */
using System;
using UnityEngine;

public class Box : GameAssets, IAttackable, IPoolable, IRespawnable
{
    /// <summary>
    /// When set, Start repeats the setup and reset that OnEnable already ran.
    /// </summary>
    [SerializeField] protected bool enableDebug;
    [Space(5)]
    [SerializeField] protected BoxTypeData boxData;

    [Space]
    [SerializeField] protected ParticleSystem boxBreakParticles;
    [SerializeField] protected GameObject box;

    [Space]
    [SerializeField] private float boxLifeTime = 3f;

    public DropTable dropTable;

    public bool isBroken = false;

    /// <summary>
    /// Default only; SetupBoxType overwrites it with boxData.score.
    /// </summary>
    private int boxScore = 20;
    public float boxLifeTimer = 0;
    public float boxHealth = 0;
    /// <summary>
    /// Consumed by GenerateItem, which sets it back to None after a spawn.
    /// </summary>
    private ItemType assignedItem = ItemType.None;
    
    private Rigidbody rb;
    private Collider col;
    private Renderer rend;

    /// <summary>
    /// Undamaged color per material index, used as the start of the red tint.
    /// </summary>
    protected Color[] primaryColors;

    public event Action OnReturnedToPool;
    
    protected virtual void Start()
    {
        if (enableDebug)
        {
            SetupBoxType();
            ResetBox();
        }
    }

    protected virtual void OnEnable()
    {
        SetupBoxType();
        ResetBox();
    }
    
    protected virtual void Awake()
    {
        ResetBox();
    }

    protected virtual void Update()
    {
        BoxTimer();
    }

    protected Rigidbody Rb
    {
        get
        {
            if (rb == null)
            {
                rb = GetComponent<Rigidbody>();
            }
            return rb;
        }
    }

    public BoxType BoxType => boxData.type;

    private Collider Col
    {
        get
        {
            if (col == null)
            {
                col = GetComponent<Collider>();
            }
            return col;
        }
    }

    /// <summary>
    /// Looked up on the child box object, not on this object.
    /// </summary>
    private Renderer Rend
    {
        get
        {
            if (rend == null)
            {
                rend = box.GetComponent<Renderer>();
            }
            return rend;
        }
    }

    public void AssignNewItem(ItemType type)
    {
        assignedItem = type;
    }
    
    public virtual void OnNuke()
    {
        BreakBox();
    }

    public virtual void OnAttackedHandler(float damageAmount)
    {
        UpdateBoxDamage(damageAmount);
    }

    public float CurrentHealth()
    {
        return boxHealth;
    }

    public void OnReturnToPoolHandler()
    {
        // Subscribers are notified before the box is reparented.
        OnReturnedToPool?.Invoke();
        
        // Repool here
        _poolManager.ReparentBoxIntoPool(gameObject, boxData.type);
    }

    public float MaxHealth()
    {
        return boxData.health;
    }

    protected void SetupBoxType()
    {
        boxScore = boxData.score;
        boxHealth = boxData.health;
        
        var scale = boxData.scale;

        Vector3 newScale = new(scale, scale, scale);
        transform.localScale = newScale;
        
        primaryColors = boxData.colors;
        UpdateBoxColor(primaryColors);
    }

    private void UpdateBoxColor(Color[] colors)
    {
        // Colors are matched by material index, so colors needs at least as many entries as the
        // renderer has materials.
        for (int i = 0; i < Rend.materials.Length; i++)
        {
            Rend.materials[i].SetColor("_BaseColor", colors[i]);
        }
    }

    public virtual void UpdateBoxDamage(float amount)
    {
        // Hits, and GreenBox's negative-damage heals, are ignored while the game timer is off.
        if (!_gameManager.IsTimerActive)
        {
            return;
        }

        _audioManager.PlaySoundFX(SFXType.BoxHit);

        boxHealth -= amount;

        Color[] tempColors = new Color[primaryColors.Length];
        // With health 10 and 4 damage, boxHealth is 6 and progress is 0.4, so each color moves 40%
        // toward red; heals lower progress and fade the tint.
        float progress = (boxData.health - boxHealth) / boxData.health;

        for (int i = 0; i < primaryColors.Length; i++)
        {
            tempColors[i] = Color.Lerp(primaryColors[i], Color.red, progress);
        }

        UpdateBoxColor(tempColors);
        
        // The clamp runs after tinting, so overkill still lands on exactly 0 and breaks the box.
        boxHealth = Mathf.Clamp(boxHealth, 0, boxData.health);

        if (boxHealth == 0)
        {
            BreakBox();
        }
    }

    private void BoxTimer()
    {
        if (!isBroken)
        {
            return;
        }
        
        // With boxLifeTime 3, the box stays broken for about three seconds before repooling.
        boxLifeTimer -= deltaTime;
        boxLifeTimer = Mathf.Clamp(boxLifeTimer, 0, boxLifeTime);

        if (boxLifeTimer == 0)
        {
            OnReturnToPoolHandler();
        }
    }

    private void BreakBox()
    {
        // Without the box asset nothing breaks: no score, no drop and no countdown.
        if (!box)
        {
            Debug.LogError("Box asset was not assigned in the inspector.");
            return;
        }

        _audioManager.PlaySoundFX(SFXType.BoxBreak);
        
        // Freezing and sleeping the body keeps the hidden box from moving while its particles
        // play.
        SetBoxPhysicsActive(false);
        box.SetActive(false);
        
        boxLifeTimer = boxLifeTime;
        
        GenerateItem();

        _playerStats.statData.boxes++;

        // Combo time is added only while the upgrade is active.
        if(_upgradeManager.ComboKingActive)
        {
            _playerStats.AddComboTime(boxData.comboTime);
        }
        
        _playerStats.AddPlayerScore(boxScore);

        boxBreakParticles.gameObject.SetActive(true);

        // Set last, so BoxTimer starts counting on the next Update.
        isBroken = true;
    }

    private void SetBoxPhysicsActive(bool active)
    {
        Col.enabled = active;
        Rb.useGravity = active;
        Rb.constraints = active ? RigidbodyConstraints.None : RigidbodyConstraints.FreezeAll;
        
        if (!active)
        {
            Rb.Sleep();
        }
    }

    private void ResetBox()
    {
        // A box with no asset is left as it is; the broken flag and physics are not reset.
        if (!box)
        {
            return;
        }
        
        isBroken = false;
        boxBreakParticles.gameObject.SetActive(false);
        box.SetActive(true);
        SetBoxPhysicsActive(true);
    }

    private GameObject AssignItem(ItemType type)
    {
        return _poolManager.GetPooledItemByType(type);
    }

    /// <summary>
    /// Virtual; GoldBox also calls it on every hit.
    /// </summary>
    protected virtual void GenerateItem()
    {
        if (assignedItem == ItemType.None)
        {
            return;
        }

        var item = AssignItem(assignedItem);
        
        if (item == null)
        {
            return;
        }
        
        if (assignedItem == ItemType.Key)
        {
            ItemOverride(item.transform).disableTimer = true;
        }
        else if (assignedItem == ItemType.Cash)
        {
            ItemOverride(item.transform).SetCashAmountItem();
        }
        
        // The item appears one unit above the box's pivot.
        Vector3 itemPosition = new(transform.position.x, transform.position.y + 1, transform.position.z);
        item.transform.position = itemPosition;
        
        item.SetActive(true);
        
        assignedItem = ItemType.None;
    }

    /// <summary>
    /// Depth-first search for an Item component below parent; the first child that has children but
    /// no Item decides the result, and later siblings are not checked.
    /// </summary>
    private Item ItemOverride(Transform parent)
    {
        foreach (Transform itemT in parent)
        {
            if(itemT.TryGetComponent(out Item item))
            {
                return item;
            }
            
            if(itemT.childCount > 0)
            {
                return ItemOverride(itemT);
            }
        }

        return null;
    }

    /// <summary>
    /// Moves the box to the level's safe respawn point.
    /// </summary>
    public void IRespawnHandler()
    {
        transform.position = LevelGenerator.Instance.SafeRespawnPoint;
    }
}
