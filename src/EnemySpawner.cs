/*
 * Breakable box that spawns pooled enemies after the player enters a room. OnEnable clears
 * tracking and subscribes to LevelGenerator.OnRoomEntered, and OnDisable undoes both. Once
 * activated, Update adds up time and spawns an enemy each time _requiredWaitTime passes, while
 * fewer than _maxEnemies are tracked. Spawned enemies hold a link back to this spawner and leave
 * the count through RemoveEnemy. A nuke damages every tracked enemy before breaking the box.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : Box, IRoomEnterHandler, IAttackable
{
    [SerializeField] private EnemyType _enemy;
    [SerializeField] private int _maxEnemies;
    [SerializeField] private float _requiredWaitTime;

    private List<Enemy> _allCurrentEnemies = new();
    
    private float _currentWaitTime;

    private bool _isActivated;

    /// <summary>
    /// Only in debug does Start activate spawning without a room entry.
    /// </summary>
    protected override void Start()
    {
        if (enableDebug)
        {
            base.Start();
            OnRoomEntered(LevelType.Standard);
        }
    }

    protected override void OnEnable()
    {
        if (_allCurrentEnemies.Count > 0)
        {
            _allCurrentEnemies.Clear();
        }
        
        base.OnEnable();
        
        // Starting at 999 spawns the first enemy on the first active frame when the required wait
        // is under 999.
        _currentWaitTime = 999f;
        _isActivated = false;
        
        LevelGenerator.OnRoomEntered += OnRoomEntered;
    }

    private void OnDisable()
    {
        if (_allCurrentEnemies.Count > 0)
        {
            _allCurrentEnemies.Clear();
        }

        _currentWaitTime = 0;
        _isActivated = false;
        
        LevelGenerator.OnRoomEntered -= OnRoomEntered;
    }

    protected override void Update()
    {
        base.Update();
        
        // The box mesh is hidden once broken, so a broken spawner stops spawning.
        if(!_isActivated || !box.gameObject.activeInHierarchy)
        {
            return;
        }

        // Only enemies with an Enemy component are tracked and count toward the cap.
        if (_allCurrentEnemies.Count >= _maxEnemies)
        {
            return;
        }

        _currentWaitTime += Time.deltaTime;
        
        if (_currentWaitTime >= _requiredWaitTime)
        {
            SpawnEnemy();
            _currentWaitTime = 0;
        }
    }

    private void SpawnEnemy()
    {
        var tempEnemy = _poolManager.GetPooledEnemyByType(_enemy);
        
        // Enemies share the spawner's parent and appear at the box mesh's position.
        tempEnemy.transform.parent = transform.parent;
        tempEnemy.transform.position = box.transform.position;
        
        var eComponent = tempEnemy.GetComponent<Enemy>();
        if (eComponent)
        {
            eComponent._spawner = this;
            _allCurrentEnemies.Add(eComponent);
        }
        
        tempEnemy.SetActive(true);
    }

    public void RemoveEnemy(Enemy e)
    {
        if (_allCurrentEnemies.Contains(e))
        {
            _allCurrentEnemies.Remove(e);
        }
        else
        {
            Debug.LogWarning("Tried to remove an enemy from a spawner that wasn't in the list of enemies");
        }
    }

    public void OnRoomEntered(LevelType levelType)
    {
        _isActivated = true;
    }

    public override void OnNuke()
    {
        Debug.Log("On Nuke spawner");
        
        foreach (var e in _allCurrentEnemies)
        {
            Debug.Log("Tried to kill enemy");
            
            // 9999 damage is applied to each tracked enemy.
            e.Damage(9999f);
        }
        base.OnNuke();
    }
}
