/*
 * Runs the hallway between rooms: trigger handlers react only to colliders tagged Player, open and
 * close its two doors and hand control to the level generator. Entering the in-trigger pauses the
 * timer, resets the combo, clears powers and the arrow target, closes the door behind the player
 * and starts an ad break, with the game frozen until CommercialBreakComplete resumes it. OnEnable
 * resets every door and trigger so a hallway taken from the pool starts closed, and entering a
 * room returns a hallway with no Level to the pool.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class LoadingHallway : GameAssets, IPoolable, IRoomEnterHandler
{
    public Level lv;

    [SerializeField] private GameObject inDoor, outDoor, outTrigger, inTrigger;
    public GameObject doorTrigger;


    public event Action OnReturnedToPool;

    private void OnEnable()
    {
        LevelGenerator.OnRoomEntered += this.OnRoomEntered;
        ResetDoors();
        }
    private void OnDisable()
    {
        LevelGenerator.OnRoomEntered -= this.OnRoomEntered;
    }

    public void OpenInDoor() => inDoor.SetActive(false);

    public void CloseInDoor() => inDoor.SetActive(true);

    public void OpenOutDoor() => outDoor.SetActive(false);

    public void CloseOutDoor() => outDoor.SetActive(true);

    public void ResetDoors()
    {
        inDoor.SetActive(true);
        outDoor.SetActive(true);
        inTrigger.SetActive(true);
        outTrigger.SetActive(true);
        doorTrigger.SetActive(true);
    }

    public void OnReturnToPoolHandler()
    {
        OnReturnedToPool?.Invoke();
        PoolManager.Instance.ReparentLevelObjectIntoPool(this.gameObject, LevelObjectType.Door);
    }

    public void WhenOutTriggerEnter(Collider collider) 
    {
        if (!collider.CompareTag("Player")) { return; }
        outTrigger.SetActive(false);
        // The out-trigger is switched off first so the generator's coroutine starts once per
        // visit; it runs on this object.
        StartCoroutine(LevelGenerator.Instance.OnDoorTriggerEntered());
    }

    public void WhenDoorTriggerEntered(Collider other)
    {
        if (!other.CompareTag("Player")) { return; }
        OpenInDoor();
        doorTrigger.SetActive(false);
    }

    public void WhenNextRoomTriggerEntered(Collider other)
    {
        if (!other.CompareTag("Player")) { return; }
        CloseOutDoor();
    }

    public void WhenInTriggerEnter(Collider collider)
    {
        if (!collider.CompareTag("Player")) { return; }
        {
            inTrigger.SetActive(false);
            _playerStats.SetTimerPause(true);
            _playerStats.ResetCombo();
            _upgradeManager.DeactivateAllPowers();
            _arrowPointer.SetTarget(null, false);
            CloseInDoor();
            PokiUnitySDK.Instance.gameplayStop();
            if (!PokiUnitySDK.Instance.adblocked)
            {
                Time.timeScale = 0f;
                _gameManager.SetMouseVisible(true);
                // The callback is set before the break starts so that, when the break ends, time,
                // the cursor and gameplay are restored.
                PokiUnitySDK.Instance.commercialBreakCallBack = CommercialBreakComplete;
                PokiUnitySDK.Instance.commercialBreak();
            }
            else
            {
                // With ads blocked, gameplay resumes at once through the same completion method.
                CommercialBreakComplete();
            }
        }
    }

    public void CommercialBreakComplete()
    {
        Time.timeScale = 1f;
        _gameManager.SetMouseVisible(false);
        PokiUnitySDK.Instance.gameplayStart();
        Debug.LogWarning("Commercial Completed");
    }

    public void OnRoomEntered(LevelType levelType)
    {
        if (this.lv == null)
        {
            OnReturnToPoolHandler();
            return;
        }
    }
}
