/*
 * Builds and recycles a chain of box-filled rooms in a Unity scene, generating them one at a time
 * and linking them by hallway doors. SetupLevel (or Reset) starts a tutorial-sized standard room
 * followed by a shop. CreateLevel then runs the floor, wall, positioning, door and box stages as
 * nested coroutines, and each stage reports completion through a shared flag that CreateLevel
 * polls. When the player passes a door, OnLevelEntered returns the oldest room's pooled objects,
 * destroys that room and builds the next room of the opposite type, so standard rooms and shops
 * alternate. A breadth-first search marks floor tiles cut off by pillars so that no pallets are
 * placed there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

/// <summary>
/// A scene component that Instance finds on first use. The pool, store, player stats, item, screen
/// shake and game manager members used without a declaration here are inherited through GameAssets.
/// </summary>
public class LevelGenerator : GameAssets
{
    /// <summary>
    /// Width bounds in tiles. Standard rooms use them for both width and depth and grow them per
    /// level (see CreateLevel). SetupLevel raises the max to the min if the two are set inverted.
    /// </summary>
    [SerializeField] private int _minWidth;
    [SerializeField] private int _maxWidth;
    /// <summary>
    /// Height bounds in tiles for standard rooms; the tutorial room uses the minimum. Random.Range
    /// with ints excludes the upper bound, so _maxHeight itself is never picked unless it equals
    /// _minHeight.
    /// </summary>
    [SerializeField] private int _minHeight;
    [SerializeField] private int _maxHeight;
    /// <summary>
    /// Divisors applied to width plus depth to get the range of pillar strips. Because of integer
    /// division, a larger divisor gives fewer strips: (8+8)/4 = 4 but (8+8)/8 = 2.
    /// </summary>
    [Header("Control Amount of Pillars - Increasing these to DECREASE amount")]
    [SerializeField] private int _minPillarsReductionValue;
    [SerializeField] private int _maxPillarsReductionValue;
    /// <summary>
    /// A bridge is a full-width slab at a random row, rolled once per standard room once the shown
    /// level reaches minLevelForBridges. percentChanceOfBridge is compared against a roll of 0 to
    /// 99, and bridgeHeight is a local y in world units, not tiles.
    /// </summary>
    [Header("Control Amount of Bridges")]
    [SerializeField] private int percentChanceOfBridge;
    [SerializeField] private int bridgeHeight;
    [SerializeField] private int minLevelForBridges;
    /// <summary>
    /// Fixed tile size of every shop room, plus growth settings for standard rooms. Each shown
    /// level adds the per-level fractions to the width bounds before flooring, and neither bound
    /// may exceed _biggestDimensionAllowed.
    /// </summary>
    [Header("Level Settings")]
    [SerializeField] private int _shopWidth = 5;
    [SerializeField] private int _shopDepth = 3;
    [SerializeField] private int _shopHeight = 3;
    [SerializeField] private int _biggestDimensionAllowed = 20;
    [SerializeField] private float _maxDimensionToAddPerLevel = 0.50f;
    [SerializeField] private float _minDimensionToAddPerLevel = 0.25f;
    /// <summary>
    /// _shop is a single scene object moved into each new shop room. SpawnBoxes filters
    /// _allBoxFormations by their level range, and _tutorialBoxFormation is the fixed layout for
    /// the first room.
    /// </summary>
    [Header("Object References")]
    [SerializeField] private GameObject _doorPiece;
    [SerializeField] private GameObject _shop;
    [SerializeField] private BoxFormationData[] _allBoxFormations;
    [SerializeField] private BoxFormationData _tutorialBoxFormation;
    /// <summary>
    /// Filled from the oldest room's hierarchy just before that room is destroyed, so its pooled
    /// children are handed back to the pool instead of being destroyed with it.
    /// </summary>
    [SerializeField] private List<IPoolable> poolableObjects = new List<IPoolable>();
    /// <summary>
    /// Seconds given to the player for the current standard room, computed in UpdateLevelTimer.
    /// </summary>
    private float currentLevelTimer;

    private Vector3 _doorTriggerDefaultPos = new Vector3(0, -100, 0);

    /// <summary>
    /// Live rooms, oldest first. New rooms are appended and DestroyOldestLevel removes index 0, so
    /// index 0 is the room that door, respawn and nuke calls act on, and the last entry is the one
    /// being positioned.
    /// </summary>
    private List<Level> _levels = new List<Level>();

    /// <summary>
    /// Rooms created since the last SetupLevel. A value of 0 selects the tutorial size, and 1 marks
    /// the first room for door indices, floor filling and tutorial contents.
    /// </summary>
    private int levelCount;

    /// <summary>
    /// World size of one tile. Tile (x, z) sits at local (x * 10, 0, z * 10), so a room's walls
    /// stand at -5 and width * 10 - 5 on x. spaceBetweenLevels is the z gap between one room's out
    /// door and the next room's in door, and the hallway door is placed halfway across it.
    /// </summary>
    private float floorPieceWidth = 10f;
    private float floorPieceWidthHalf = 5f;
    private float spaceBetweenLevels = 20;

    /// <summary>
    /// Level number shown to the player and sent to player stats. The tutorial and each standard
    /// room increment it, shops do not, and it drives room growth, bridges and which box formations
    /// are allowed.
    /// </summary>
    private int _currentLevelToShowPlayer = 0;


    /// <summary>
    /// Raised with Standard when the first room finishes after setup, and with the type of the room
    /// at index 0 after a door trigger.
    /// </summary>
    public static event RoomTriggerEventHandler OnRoomEntered;
    /// <summary>
    /// Set by SetupLevel so that the first CreateLevel to finish can start the game and announce
    /// the room. It is cleared at once, so later rooms skip this step.
    /// </summary>
    private bool _doesPlayerNeedToBeActivated = true;

    /// <summary>
    /// Indices into _allBoxFormations that are valid for the current level, rebuilt by SpawnBoxes
    /// before any pallet is picked.
    /// </summary>
    private List<int> _allowedPallets;

    private int _tutorialLevelWidth = 6;
    private int _tutorialLevelDepth = 6;

    /// <summary>
    /// A pillar tile is only placed when a roll of 1 to 99 exceeds this value, giving 84 chances in
    /// 99 per tile, which leaves random gaps in a strip.
    /// </summary>
    private int continuePercentChanceForPillars = 15;
    /// <summary>
    /// Chance per step that a wall side uses a one-tile half wall instead of a two-tile wall, which
    /// varies the wall pattern.
    /// </summary>
    private float wallHalfChance = 0.05f;

    /// <summary>
    /// Pallets per room equal the floor tile count times a random ratio in this range; for example,
    /// 10 x 10 tiles at 0.15 gives 15 pallets.
    /// </summary>
    [SerializeField] private float minPalletToNodeRatio = 0.12f;
    [SerializeField] private float maxPalletToNodeRatio = 0.21f;

    /// <summary>
    /// Candidate tiles for pallets, rebuilt in SpawnBoxes. A tile is removed once a pallet is
    /// placed on it, so no tile is used twice. CreateFloor recomputes _inaccessibleNodes for the
    /// room being built.
    /// </summary>
    private List<Vector2Int> _unoccupiedNodes = new List<Vector2Int>();
    private List<(int, int)> _inaccessibleNodes;

    /// <summary>
    /// Sign sprites for the tutorial room, used in the order its sign objects appear. The mobile
    /// array replaces this one when MobileActive is set. Each array needs at least as many entries
    /// as the formation has signs.
    /// </summary>
    [SerializeField]
    private LocalizedSprite[] _tutorialMsgKeys;
    [SerializeField]
    private LocalizedSprite[] _tutorialMsgKeysMobile;

    /// <summary>
    /// Serialises CreateLevel: the flag is set while one room is being built, and any other
    /// CreateLevel call waits for it to clear. Coroutines run on the main thread and nothing yields
    /// between the check and the set, so two builds cannot both pass the check.
    /// </summary>
    private bool _isCreatingLevel;
    /// <summary>
    /// Completion flags for the stages of the room being built. Each stage coroutine sets its flag
    /// last, and CreateLevel polls it. The flags are shared and only meaningful because one build
    /// runs at a time; CreateLevel clears them before starting the stages.
    /// </summary>
    private bool _isFloorGenerated;
    private bool _isWallsGenerated;
    private bool _isBoxesSpawned;
    private bool _isItemsPopulated;

    #region Public Functions

    /// <summary>
    /// Out hallway of the oldest room; it is null until CreateDoor has run for that room.
    /// </summary>
    public Transform DoorForPlayerToGetTo()
    {
        return _levels[0].outHallway.transform;
    }

    public static LevelGenerator instance;
    /// <summary>
    /// Looks the component up in the scene on first use and caches it in the public static field.
    /// Returns null if no LevelGenerator exists.
    /// </summary>
    public static LevelGenerator Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<LevelGenerator>();
            }
            return instance;
        }
    }

    /// <summary>
    /// A point 3 units above the oldest room's origin, which is the centre of its tile (0, 0)
    /// rather than of the whole room.
    /// </summary>
    public Vector3 SafeRespawnPoint
    {
        get { return new Vector3(_levels[0].transform.position.x, 3f, _levels[0].transform.position.z); }
    }

    #endregion Public Functions

    #region Unity Functions
    private void Awake()
    {
    }

    /// <summary>
    /// Restarts generation from the tutorial room: stops every coroutine on this component, clears
    /// the stage flags and counters, then starts a standard build and a shop build. The standard
    /// build starts first and claims _isCreatingLevel before its first yield, so the tutorial room
    /// becomes level 0 and the shop waits to become level 1.
    /// </summary>
    public void SetupLevel()
    {
        // Halting every coroutine ensures nothing is still running that could set the stage flags
        // cleared below.
        StopAllCoroutines();

        _isCreatingLevel = false;
        _isFloorGenerated = false;
        _isWallsGenerated = false;
        _isBoxesSpawned = false;
        _isItemsPopulated = false;
        _arrowPointer.SetTarget(null, false);

        _doesPlayerNeedToBeActivated = true;

        levelCount = 0;
        _currentLevelToShowPlayer = 0;

        // Keeps the random ranges valid when the inspector bounds are inverted.
        if (_maxWidth < _minWidth)
        {
            _maxWidth = _minWidth;
        }
        if (_maxHeight < _minHeight)
        {
            _maxHeight = _minHeight;
        }

        _allowedPallets = new List<int>();

        if (standardLevelRoutine != null)
        {
            StopCoroutine(standardLevelRoutine);
        }
        standardLevelRoutine = CreateLevel(LevelType.Standard);
        StartCoroutine(standardLevelRoutine);

        if (storeLevelRoutine != null)
        {
            StopCoroutine(storeLevelRoutine);
        }
        storeLevelRoutine = CreateLevel(LevelType.Shop);
        StartCoroutine(storeLevelRoutine);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Hands back the pooled objects under the oldest room only, destroys every room object, and
    /// rebuilds from scratch through SetupLevel. Unlike DestroyOldestLevel, it does all of this in
    /// one frame.
    /// </summary>
    public void Reset()
    {

        if (_levels.Count > 0)
        {
            if (poolableObjects.Count > 0) { poolableObjects.Clear(); }
            // The search is recursive, so pooled objects nested under other children are found
            // too.
            poolableObjects = GetPooledObjectsInTransform(_levels[0].transform);
            if (poolableObjects.Count < 1) { Debug.LogWarning("No Ipoolable Objects were found In levels[0] transform!"); }
            else
            {
                foreach (IPoolable poolable in poolableObjects)
                {
                    Debug.Log(poolable.ToString() + " Returned to pool.");
                    poolable.OnReturnToPoolHandler();
                }
            }
            foreach (Level level in _levels)
            {
                Destroy(level.gameObject);
            }
            _levels.Clear();
        }

        SetupLevel();
    }

    #endregion Unity Functions

    #region Level Generation Functions

    /// <summary>
    /// Moves the newest room so that its in door lines up with the previous room's out door, then
    /// adds its door; the first room goes to (5, 0, 5). The new room is still at (0, -200, 0), so
    /// levelAnchor is that position minus CalculateInDoorPos. Adding the previous room's world
    /// out-door point gives x and z, and z also gains spaceBetweenLevels. For example, with the
    /// previous room at (5, 0, 5), its out door at (30, 0, 60) and the new in door at (20, 0, 0),
    /// the new room lands at (15, 0, 85).
    /// </summary>
    private void PositionNewestLevel(LevelType levelType)
    {
        if (_levels.Count == 0)
        {
            return;
        }

        if (_levels.Count == 1)
        {
            _levels[0].transform.position = new Vector3(5, 0, 5);
            CreateDoor(_levels[0]);
            return;
        }
        Level nextLevel = _levels[_levels.Count - 1];
        Level levelToConnectFrom = _levels[_levels.Count - 2];
        Vector3 levelAnchor = nextLevel.transform.position - nextLevel.CalculateInDoorPos(floorPieceWidth);
        Vector3 posThingy = levelToConnectFrom.CalculateOutDoorPos(floorPieceWidth);

        nextLevel.transform.position = new Vector3(
            ((posThingy.x) + levelAnchor.x + levelToConnectFrom.transform.position.x),
            0,
            ((posThingy.z) + levelAnchor.z + levelToConnectFrom.transform.position.z + spaceBetweenLevels));


        // A shop room receives the single shop object at its centre, width * 10 / 2 on x and depth
        // * 10 / 2 on z from its origin (25 and 15 for the default 5 by 3 shop), and then the
        // store's items are refreshed.
        if (nextLevel.levelType == LevelType.Shop)
        {
            _shop.transform.position = nextLevel.transform.position + new Vector3((nextLevel.width * floorPieceWidth) / 2, 0, (nextLevel.depth * floorPieceWidth) / 2);
            _storeManager.AssignItemsToStore(UpgradeType.Instagib, UpgradeType.Instagib, UpgradeType.Instagib, true);
        }

        CreateDoor(nextLevel);
    }

    private IEnumerator standardLevelRoutine;
    private IEnumerator storeLevelRoutine;

    /// <summary>
    /// Builds one room in stages, starting each as a coroutine and awaiting it by polling its flag:
    /// size selection, floor and pillars, walls, positioning with the door, then boxes and the key
    /// for standard rooms. A shop's hallway in door is opened at once. The first build to finish
    /// after SetupLevel also starts the game if the title screen is skipped.
    /// </summary>
    private IEnumerator CreateLevel(LevelType levelType)
    {
        // Waits for any other build to end; see _isCreatingLevel.
        while (_isCreatingLevel)
        {
            yield return null;
        }


        _isCreatingLevel = true;

        int meshWidth = 0;
        int meshDepth = 0;
        int meshHeight = 0;


        // levelCount is 0 only for the first build after SetupLevel, which uses the fixed 6 by 6
        // tutorial size whatever type was requested.
        if (levelCount == 0)
        {
            //Tutorial Level
            meshWidth = _tutorialLevelWidth;
            meshDepth = _tutorialLevelDepth;
            meshHeight = _minHeight;
            _currentLevelToShowPlayer++;
        }
        else if (levelType == LevelType.Standard)
        {
            // Standard Level
            int minDimensionSize = Mathf.Clamp((int)Mathf.Floor(_minWidth + _currentLevelToShowPlayer * _minDimensionToAddPerLevel), 0, _biggestDimensionAllowed);
            // The bounds grow with the shown level and are clamped to 0.._biggestDimensionAllowed.
            // With _minWidth 6, _maxWidth 10 and level 4: min = floor(6 + 4 * 0.25) = 7 and max =
            // floor(10 + 4 * 0.5) = 12. Random.Range(7, 12) then picks 7 to 11, separately for
            // width and for depth.
            int maxDimensionSize = Mathf.Clamp((int)Mathf.Floor(_maxWidth + _currentLevelToShowPlayer * _maxDimensionToAddPerLevel), 0, _biggestDimensionAllowed);
            meshWidth = Random.Range(minDimensionSize, maxDimensionSize);
            meshDepth = Random.Range(minDimensionSize, maxDimensionSize);
            meshHeight = Random.Range(_minHeight, _maxHeight);
            _currentLevelToShowPlayer++;
            // Only standard rooms report their level number to player stats.
            _playerStats.UpdateLevelIndex(_currentLevelToShowPlayer, false);
        }
        else if (levelType == LevelType.Shop)
        {
            // Store level
            meshWidth = _shopWidth;
            meshDepth = _shopDepth;
            meshHeight = _shopHeight;
        }

        levelCount++;

        int doorInIndex;
        int doorOutIndex;

        // The first room has fixed door columns 0 and 1. Other rooms pick each column with
        // Random.Range(1, meshWidth - 1), i.e. 1 to width - 2, which keeps doors off the corner
        // columns; width 8 gives 1 to 6.
        if (levelCount == 1)
        {
            //First Level Setup
            doorInIndex = 0;
            doorOutIndex = 1;
        }
        else
        {
            //All Other Level Setups
            doorInIndex = Random.Range(1, meshWidth - 1);
            doorOutIndex = Random.Range(1, meshWidth - 1);
        }

        GameObject levelObject = new GameObject();
        // Parked 200 units below the origin until PositionNewestLevel moves it. That parked
        // position is part of PositionNewestLevel's anchor calculation.
        levelObject.transform.position = Vector3.down * 200;

        Level newLevel = levelObject.AddComponent<Level>();

        newLevel.doorInIndex = doorInIndex;
        newLevel.doorOutIndex = doorOutIndex;
        newLevel.width = meshWidth;
        newLevel.depth = meshDepth;
        newLevel.height = meshHeight;
        levelObject.name = "level" + _levels.Count;
        newLevel.levelType = levelType;

        // Grid indexed [x, z] in tiles. PositionNewestLevel and the stages below expect the room
        // to already be the last list entry.
        newLevel.floorNodes = new FloorNode[meshWidth, meshDepth];
        _levels.Add(newLevel);

        _isFloorGenerated = false;
        _isWallsGenerated = false;
        _isBoxesSpawned = false;
        _isItemsPopulated = false;


        // Each stage coroutine is kept in a field so that starting the stage again first stops any
        // previous run of it.
        if (createFloorRoutine != null)
        {
            StopCoroutine(createFloorRoutine);
        }
        createFloorRoutine = CreateFloor(newLevel, meshWidth, meshDepth, meshHeight);
        StartCoroutine(createFloorRoutine);

        while (!_isFloorGenerated)
        {
            yield return null;
        }

        if (generateWallsRoutine != null)
        {
            StopCoroutine(generateWallsRoutine);
        }
        generateWallsRoutine = GenerateWalls(newLevel);
        StartCoroutine(generateWallsRoutine);

        while (!_isWallsGenerated)
        {
            yield return null;
        }

        // Floor and walls are built in local space first; only now is the room moved beside the
        // previous one and given its out door.
        PositionNewestLevel(levelType);


        if (newLevel.levelType == LevelType.Standard)
        {
            // The first room gets the fixed tutorial layout at tile (2, 2), with its key box
            // chosen there, so no random boxes or key placement run.
            if (levelCount == 1)
            {
                SetupTutorialContents(newLevel, 2, 2);
                _isBoxesSpawned = true;
            }
            else
            {
                if (spawnBoxesRoutine != null)
                {
                    StopCoroutine(spawnBoxesRoutine);
                }
                spawnBoxesRoutine = SpawnBoxes(newLevel);
                StartCoroutine(spawnBoxesRoutine);

                while (!_isBoxesSpawned)
                {
                    yield return null;
                }

                if (itemInBoxRoutine != null)
                {
                    StopCoroutine(itemInBoxRoutine);
                }
                itemInBoxRoutine = PlaceItemsInBoxes(newLevel);
                StartCoroutine(itemInBoxRoutine);

                while (!_isItemsPopulated)
                {
                    yield return null;
                }
            }
        }

        // Shop rooms have no key to collect, so their hallway in door opens immediately.
        if (newLevel.levelType == LevelType.Shop)
        {
            newLevel.outHallway.OpenInDoor();
        }

        _isCreatingLevel = false;

        if (_doesPlayerNeedToBeActivated)
        {
            _doesPlayerNeedToBeActivated = false;
            if (_gameManager.gameSettings.skipTitleScreen)
            {
                _gameManager.StartGame();
            }
            // Announced as Standard regardless of which build got here first; after SetupLevel
            // that build is the tutorial room.
            OnRoomEntered?.Invoke(LevelType.Standard);
        }
    }


    #region Floor Generation

    /// <summary>
    /// Places one straight strip of pillar tiles, one tile thick, along x or along z. The start is
    /// drawn from 1 to size - 2 and the length from 1 to size - 3, and the start is pulled back if
    /// the strip would pass size - 1. For example, with width 10, xPos 7 and wideness 5, 7 + 5 = 12
    /// &gt; 9, so xPos becomes 4 and the strip covers x 4 to 8. Tiles that already hold a piece or
    /// are occupied are skipped, and placed tiles become occupied Column nodes.
    /// </summary>
    private void CreateRaisedFloorPiece(Level lv, int width, int depth)
    {
        bool horizontalWall = Random.Range(0, 2) == 0;
        int wideness;
        int depthness;
        int xPos = Random.Range(1, width - 1);
        int zPos = Random.Range(1, depth - 1);

        if (horizontalWall)
        {
            wideness = Random.Range(1, width - 2);
            // Random.Range(1, 1) returns 1, so the strip is one tile thick.
            depthness = Random.Range(1, 1);
        }
        else
        {
            wideness = Random.Range(1, 1);
            depthness = Random.Range(1, depth - 2);
        }

        if (xPos + wideness > width - 1)
        {
            xPos -= (xPos + wideness) - (width - 1);
        }

        if (zPos + depthness > depth - 1)
        {
            zPos -= (zPos + depthness) - (depth - 1);
        }

        for (int x = xPos; x < xPos + wideness; x++)
        {
            for (int z = zPos; z < zPos + depthness; z++)
            {
                if (Random.Range(1, 100) > continuePercentChanceForPillars && lv.floorNodes[x, z]._floorPiece == null && lv.floorNodes[x, z]._occupied == false)
                {
                    GameObject floorObject = _poolManager.GetPooledLevelObjectByType(LevelObjectType.RaisedFloor);
                    floorObject.transform.parent = lv.transform;
                    // Pillars are placed in the room's local tile grid, which is why the room can
                    // be built before it is positioned.
                    floorObject.transform.localPosition = new Vector3(x * floorPieceWidth, 0, z * floorPieceWidth);
                    floorObject.transform.rotation = Quaternion.identity;
                    floorObject.SetActive(true);
                    FloorNode node = new FloorNode(NodeType.Column, floorObject);
                    node._occupied = true;
                    lv.floorNodes[x, z] = node;
                }
            }
        }
    }

    /// <summary>
    /// Uses the floor prefab, flipped 180 degrees about z, as a ceiling scaled to the room's tile
    /// counts and raised to height * 10. Its x and z, width * 5 - 5 and depth * 5 - 5, equal the
    /// centre of the tile grid, the same point CreateFloorPiece uses; for width 6 both give 25.
    /// </summary>
    private void CreateCeilingPiece(Level lv, int height)
    {
        GameObject floorObject = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Floor);
        floorObject.transform.parent = lv.transform;
        floorObject.SetActive(true);
        floorObject.transform.eulerAngles = new Vector3(0, 0, 180);
        floorObject.transform.localScale = new Vector3(lv.width, 1, lv.depth);
        floorObject.transform.localPosition = new Vector3((lv.width * floorPieceWidthHalf) - floorPieceWidthHalf, height * floorPieceWidth, (lv.depth * floorPieceWidthHalf) - floorPieceWidthHalf);
    }

    /// <summary>
    /// One stretched floor object under all tiles, centred on the grid.
    /// </summary>
    private void CreateFloorPiece(Level lv)
    {
        GameObject floorObject = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Floor);
        floorObject.transform.parent = lv.transform;
        floorObject.transform.eulerAngles = Vector3.zero;
        floorObject.transform.localScale = new Vector3(lv.width, 1, lv.depth);
        floorObject.transform.localPosition = new Vector3(((lv.width - 1) * floorPieceWidth) / 2f, 0, ((lv.depth - 1) * floorPieceWidth) / 2f);
        floorObject.SetActive(true);
    }

    private IEnumerator createFloorRoutine;

    /// <summary>
    /// Builds the floor stage: pillar strips for standard rooms after the first (one per frame),
    /// the inaccessible-tile search, the ceiling and floor, then Floor nodes for unoccupied tiles
    /// and an optional bridge. The first room stops right after the floor object, so its grid
    /// entries are never filled here.
    /// </summary>
    private IEnumerator CreateFloor(Level lv, int width, int depth, int height)
    {
        int raisedFloorsToMake = 0;

        if (lv.levelType == LevelType.Standard)
        {
            if (levelCount <= 1)
            {
                raisedFloorsToMake = 0;
            }
            else
            {
                // The range runs from (width + depth) / _minPillarsReductionValue to (width +
                // depth) / _maxPillarsReductionValue, using integer division with the upper bound
                // excluded. With 10 + 10 tiles and divisors 5 and 2, that is Random.Range(4, 10),
                // so 4 to 9 strips.
                raisedFloorsToMake = Random.Range((width + depth) / _minPillarsReductionValue, (width + depth) / _maxPillarsReductionValue);
            }
        }

        for (int i = 0; i < raisedFloorsToMake; i++)
        {
            CreateRaisedFloorPiece(lv, width, depth);
            yield return null;
        }

        // Runs after all pillars exist so that the search sees their occupied tiles. SpawnBoxes
        // reads the result to keep pallets out of walled-off pockets.
        _inaccessibleNodes = FindInaccessibleNodes(lv.floorNodes);

        CreateCeilingPiece(lv, height);

        yield return null;

        CreateFloorPiece(lv);

        yield return null;

        if (levelCount <= 1)
        {
            _isFloorGenerated = true;
            yield break;
        }

        if (lv.levelType == LevelType.Standard)
        {
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < depth; z++)
                {
                    if (!lv.floorNodes[x, z]._occupied)
                    {
                        // Every unoccupied tile gets a Floor node, one per frame, except a tile
                        // matched here, which is written without waiting.
                        if (z == 0 && x == lv.doorInIndex || z == lv.depth && x == lv.doorOutIndex)
                        {
                            FloorNode node = new FloorNode(NodeType.Floor, null);
                            lv.floorNodes[x, z] = node;
                            continue;
                        }
                        else
                        {
                            FloorNode node = new FloorNode(NodeType.Floor, null);
                            lv.floorNodes[x, z] = node;
                            yield return null;
                        }
                    }
                }
            }

        }

        // Bridges only appear from minLevelForBridges onward. The roll is reused as the row, 0 to
        // depth - 1, so the slab covers that row at z = row * 10 across the full width.
        if (lv.levelType == LevelType.Standard && _currentLevelToShowPlayer >= minLevelForBridges)
        {
            int bridgeRoll = Random.Range(0, 100);

            if (bridgeRoll < percentChanceOfBridge)
            {
                GameObject bridgeObject = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Bridge);
                bridgeRoll = Random.Range(0, depth);
                bridgeObject.transform.parent = lv.transform;
                bridgeObject.transform.localScale = new Vector3(width * floorPieceWidth, 1, floorPieceWidth);
                // The x centre, (width * 10) / 2 - 5, matches the grid centre; for width 6 it is
                // 25.
                bridgeObject.transform.localPosition = new Vector3(((width * floorPieceWidth) / 2) - floorPieceWidthHalf, bridgeHeight, ((bridgeRoll) * floorPieceWidth));
                bridgeObject.SetActive(true);
                yield return null;
            }
        }

        _isFloorGenerated = true;
    }

    #endregion Floor Generation

    #region Wall Generation

    /// <summary>
    /// Fills the x = -5 side from the far end (z = depth) down to 0 with two-tile walls, switching
    /// to a half wall when one tile remains or on a wallHalfChance roll. After each step,
    /// currentWidth is the first tile the piece covers, and the z centre is that tile times 10,
    /// plus 5 per tile covered, minus 5. For depth 5 this gives a full wall on tiles 3-4 (z 35), a
    /// full wall on 1-2 (z 15) and a half wall on tile 0 (z 0), unless a roll picks a half wall
    /// earlier.
    /// </summary>
    private void CreateLeftWall(Level lv)
    {
        GameObject wall = null;
        float currentWidth = lv.depth;
        while (currentWidth > 0)
        {
            int wallWidth;
            if (currentWidth == 1)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentWidth--;
                wallWidth = 1;
            }
            else if (Random.Range(0, 1f) < wallHalfChance)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentWidth--;
                wallWidth = 1;
            }
            else
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Wall);
                currentWidth -= 2;
                wallWidth = 2;
            }
            wall.name = "LEFTWALL";
            wall.transform.parent = lv.transform;
            wall.transform.localEulerAngles = new Vector3(90, 0, -90);
            wall.SetActive(true);
            // The y centre, height * 5, is half the room's height of height * 10, so the wall
            // stands on the floor.
            wall.transform.localPosition = new Vector3(-floorPieceWidth / 2, lv.height * floorPieceWidthHalf, (currentWidth * floorPieceWidth) + (floorPieceWidthHalf * wallWidth) - floorPieceWidthHalf);
        }
    }

    /// <summary>
    /// Mirror of CreateLeftWall on the x = width * 10 - 5 side, facing the other way; the same tile
    /// walk and z formula apply.
    /// </summary>
    private void CreateRightWall(Level lv)
    {
        GameObject wall = null;
        float currentWidth = lv.depth;
        while (currentWidth > 0)
        {
            int wallWidth;
            if (currentWidth == 1)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentWidth--;
                wallWidth = 1;
            }
            else if (Random.Range(0, 1f) < wallHalfChance)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentWidth--;
                wallWidth = 1;
            }
            else
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Wall);
                currentWidth -= 2;
                wallWidth = 2;
            }
            wall.name = "RIGHTWALL";
            wall.transform.parent = lv.transform;
            wall.transform.localEulerAngles = new Vector3(90, 0, 90);
            wall.SetActive(true);
            wall.transform.localPosition = new Vector3(lv.width * floorPieceWidth - floorPieceWidth / 2, lv.height * floorPieceWidth / 2, (currentWidth * floorPieceWidth) + (floorPieceWidthHalf * wallWidth) - floorPieceWidthHalf);
        }
    }

    /// <summary>
    /// Walks x from 0 up to width along the z = -5 side, leaving an opening at doorInIndex except
    /// while this room is the only one in the list, when no in door is cut. The tile just before
    /// the door is forced to a half wall so a two-tile wall can never cover the door tile. The last
    /// tile is also a half wall so that nothing overruns the width.
    /// </summary>
    private void CreateFrontWall(Level lv)
    {
        GameObject wall = null;
        float currentDepth = 0;
        while (currentDepth < lv.width)
        {
            int wallWidth;

            if (_levels.Count != 1 && lv.doorInIndex - currentDepth == 1)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentDepth += 1;
                wallWidth = 1;
            }
            else if (_levels.Count != 1 && lv.doorInIndex - currentDepth == 0)
            {
                currentDepth += 1;
                continue;
            }
            else if (currentDepth == lv.width - 1)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentDepth += 1;
                wallWidth = 1;
            }
            else if (Random.Range(0, 1f) < wallHalfChance)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentDepth += 1;
                wallWidth = 1;
            }
            else
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Wall);
                currentDepth += 2;
                wallWidth = 2;
            }
            wall.name = "FRONTWALL";
            wall.transform.parent = lv.transform;
            wall.transform.localEulerAngles = new Vector3(90, 0, 0);
            wall.SetActive(true);
            // After the step, currentDepth is one past the last tile covered, so the centre is
            // that last tile's x, minus 5 per tile, plus 5. A full wall on tiles 2-3 ends at
            // currentDepth 4 and sits at x = 30 - 10 + 5 = 25.
            wall.transform.localPosition = new Vector3((currentDepth - 1) * floorPieceWidth - (floorPieceWidthHalf * wallWidth) + floorPieceWidthHalf, lv.height * floorPieceWidthHalf, -floorPieceWidthHalf);
        }
    }

    /// <summary>
    /// The same walk on the z = depth * 10 - 5 side, with the opening at doorOutIndex. Every room
    /// has this opening because each one gets an out door from CreateDoor.
    /// </summary>
    private void CreateBackWall(Level lv)
    {
        GameObject wall = null;
        float currentDepth = 0;
        while (currentDepth < lv.width)
        {
            int wallWidth;
            if (lv.doorOutIndex - currentDepth == 1)
            {
                wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                currentDepth += 1;
                wallWidth = 1;
            }
            else if (lv.doorOutIndex - currentDepth == 0)
            {
                currentDepth += 1;
                continue;
            }
            else
            {
                if (currentDepth == lv.width - 1)
                {
                    wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                    currentDepth += 1;
                    wallWidth = 1;
                }
                else if (Random.Range(0, 1f) < wallHalfChance)
                {
                    wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.WallHalf);
                    currentDepth += 1;
                    wallWidth = 1;
                }
                else
                {
                    wall = _poolManager.GetPooledLevelObjectByType(LevelObjectType.Wall);
                    currentDepth += 2;
                    wallWidth = 2;
                }
            }

            wall.name = "BACKWALL";
            wall.transform.parent = lv.transform;
            wall.transform.localEulerAngles = new Vector3(90, 0, 180);
            wall.SetActive(true);
            wall.transform.localPosition = new Vector3((currentDepth - 1) * floorPieceWidth - (floorPieceWidthHalf * wallWidth) + floorPieceWidthHalf, (lv.height * floorPieceWidth) / 2, (lv.depth * floorPieceWidth) - floorPieceWidth / 2);
        }
    }

    #endregion Wall Generation


    private IEnumerator generateWallsRoutine;

    /// <summary>
    /// Builds one wall side per frame and waits a few extra frames before setting
    /// _isWallsGenerated, which lets CreateLevel go on to positioning.
    /// </summary>
    private IEnumerator GenerateWalls(Level lv)
    {
        CreateLeftWall(lv);
        yield return null;

        CreateRightWall(lv);
        yield return null;

        CreateFrontWall(lv);
        yield return null;

        CreateBackWall(lv);
        yield return null;

        yield return null;

        yield return null;

        yield return null;
        _isWallsGenerated = true;
    }

    #region Door Generation

    /// <summary>
    /// Takes a door object from the pool and places it at the room's world out-door point, pushed
    /// half the room gap further in z so the hallway sits midway between this room and the next. If
    /// the door has a LoadingHallway, the door and room are linked both ways, and a standard room's
    /// door trigger starts inactive.
    /// </summary>
    private void CreateDoor(Level lv)
    {
        GameObject door = PoolManager.Instance.GetPooledLevelObjectByType(LevelObjectType.Door);

        door.SetActive(true);

        Vector3 doorPos = lv.transform.position + lv.CalculateOutDoorPos(floorPieceWidth);
        doorPos.z += spaceBetweenLevels / 2f;
        door.transform.position = doorPos;


        if (door.TryGetComponent(out LoadingHallway lh))
        {
            lv.outHallway = lh;
            lh.lv = lv;

            if (lv.levelType == LevelType.Standard)
            {
                lh.doorTrigger.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called from a hallway trigger. Starts OnLevelEntered with the type of the second room in the
    /// list, then waits until no build is running before opening the out door of the hallway at
    /// index 0 and raising OnRoomEntered with that room's type.
    /// </summary>
    public IEnumerator OnDoorTriggerEntered()
    {
        OnLevelEnteredHandler(_levels[1].levelType);
        Debug.Log("Entered door trigger...");
        while (_isCreatingLevel)
        {
            yield return null;
        }

        OpenHallwayOutDoor();
        OnRoomEntered?.Invoke(_levels[0].levelType);
    }

    #endregion Door Generation

    #region Box Spawning

    private IEnumerator spawnBoxesRoutine;

    /// <summary>
    /// Fills a standard room with pallets. It filters formations by level range, gathers every tile
    /// that is not a door tile, not walled off and not a pillar, then places palletsToPlace pallets
    /// on random distinct tiles, one per frame. Placement stops early if the candidate list runs
    /// out.
    /// </summary>
    private IEnumerator SpawnBoxes(Level lv)
    {
        _allowedPallets.Clear();
        for (int i = 0; i < _allBoxFormations.Length; i++)
        {
            // A formation is allowed when the current shown level lies within its inclusive
            // [_minLevel, _maxLevel] range.
            if (_currentLevelToShowPlayer >= _allBoxFormations[i]._minLevel && _currentLevelToShowPlayer <= _allBoxFormations[i]._maxLevel)
            {
                Debug.Log(_currentLevelToShowPlayer);
                _allowedPallets.Add(i);
            }
        }

        lv.allBoxesInLevel = new List<Box>();

        if (_allBoxFormations.Length == 0)
        {
            Debug.LogError("There are no box formations, please add some");
            yield break;
        }

        _unoccupiedNodes.Clear();
        for (int w = 0; w < lv.width; w++)
        {
            for (int d = 0; d < lv.depth; d++)
            {
                // Excludes the in-door tile (row 0) and the out-door tile (row depth - 1) so that
                // pallets never block a doorway.
                if (!(d == 0 && w == lv.doorInIndex) && !(d == lv.depth - 1 && w == lv.doorOutIndex) && !_inaccessibleNodes.Contains((w, d)))
                {
                    switch (lv.floorNodes[w, d]._nodeType)
                    {
                        case NodeType.Column:
                            // This continue applies to the enclosing for loop, so a pillar tile is
                            // never added as a candidate.
                            continue;
                        case NodeType.Floor:
                            palletJacking = 0;
                            break;
                        case NodeType.SmallRaised:
                            palletJacking = 1;
                            break;
                        case NodeType.MedRaised:
                            palletJacking = 0;
                            break;
                        case NodeType.LargeRaised:
                            palletJacking = 0;
                            break;
                        case NodeType.None:
                            palletJacking = 0;
                            break;
                    }
                    _unoccupiedNodes.Add(new Vector2Int(w, d));
                }
            }
        }

        randomizedPalletToNodeRatio = Random.Range(minPalletToNodeRatio, maxPalletToNodeRatio);
        // Truncated to int: 7 x 9 = 63 tiles at ratio 0.2 gives 12.6, so 12 pallets.
        palletsToPlace = (int)(lv.width * lv.depth * randomizedPalletToNodeRatio);

        // We go through floor nodes IN the level, and place boxes there.

        for (int i = 0; i < palletsToPlace; i++)
        {
            if (_unoccupiedNodes.Count == 0)
            {
                Debug.LogWarning("Tried to place a pallet but there was no empty node");
                break;
            }

            // Taking a random index and then calling RemoveAt ensures each tile is used at most
            // once; the node is also marked occupied.
            int rand = Random.Range(0, _unoccupiedNodes.Count);
            Vector2Int pos = _unoccupiedNodes[rand];
            if (placePalletRoutine != null)
            {
                StopCoroutine(placePalletRoutine);
            }
            // On a standard room, PlacePallet has no yield on its path, so StartCoroutine runs it
            // to the end before returning, and the stored routine has already finished.
            placePalletRoutine = PlacePallet(pos.x, pos.y, lv, 0);
            StartCoroutine(placePalletRoutine);
            lv.floorNodes[pos.x, pos.y]._occupied = true;
            _unoccupiedNodes.RemoveAt(rand);
            yield return null;
        }
        _isBoxesSpawned = true;
    }

    /// <summary>
    /// Lays out the fixed tutorial formation offset by tile (wIndex, dIndex) from the room origin.
    /// Signs take localized sprites in order of appearance. Every box gets an item from its drop
    /// table and then an assigned item: the box at keyIndex 4, the fifth, gets the key and the rest
    /// get cash. The tutorial formation needs at least five boxes for a key to exist.
    /// </summary>
    private void SetupTutorialContents(Level lv, int wIndex, float dIndex)
    {
        BoxFormationData data = _tutorialBoxFormation;

        int keyIndex = 4;

        lv.allBoxesInLevel = new List<Box>();

        int k = 0;
        foreach (PalletableObjectData obj in data._otherObjects)
        {
            Debug.Log("Creating palletable object");
            GameObject newObject = _poolManager.GetPooledLevelObjectByType(obj._objectType);
            newObject.transform.position = obj._position + lv.transform.position + new Vector3(wIndex * floorPieceWidth, palletJacking, dIndex * floorPieceWidth);
            newObject.transform.eulerAngles = obj._eulerAngles;
            newObject.transform.parent = lv.transform;
            newObject.gameObject.SetActive(true);

            if (obj._objectType == LevelObjectType.Sign)
            {
                if (MobileActive)
                {
                    newObject.GetComponentInChildren<LocalizeSpriteEvent>().AssetReference = _tutorialMsgKeysMobile[k];
                }
                else
                {
                    newObject.GetComponentInChildren<LocalizeSpriteEvent>().AssetReference = _tutorialMsgKeys[k];
                }
                k++;
            }
        }

        for (int i = 0; i < data._boxes.Length; i++)
        {
            Box newBox = _poolManager.GetPooledBoxByType(data._boxes[i]._boxType).GetComponent<Box>();
            newBox.AssignNewItem(_itemManager.GenerateRandomItemTypeFromTable(newBox.dropTable));
            newBox.transform.position = data._boxes[i]._position + lv.transform.position + new Vector3(wIndex * floorPieceWidth, palletJacking, dIndex * floorPieceWidth);
            newBox.transform.eulerAngles = data._boxes[i]._eulerAngles;
            newBox.transform.parent = lv.transform;
            newBox.gameObject.SetActive(true);

            if (i == keyIndex)
            {
                newBox.AssignNewItem(ItemType.Key);
            }
            else
            {
                newBox.AssignNewItem(ItemType.Cash);
            }

            lv.allBoxesInLevel.Add(newBox);
        }
    }

    private IEnumerator itemInBoxRoutine;

    /// <summary>
    /// Picks one random box from the room and assigns it the key; other boxes are not touched here.
    /// The room must already hold at least one box.
    /// </summary>
    private IEnumerator PlaceItemsInBoxes(Level lv)
    {
        int rand = Random.Range(0, lv.allBoxesInLevel.Count);
        lv.allBoxesInLevel[rand].AssignNewItem(ItemType.Key);

        _isItemsPopulated = true;
        yield return null;
    }

    private IEnumerator placePalletRoutine;

    private float randomizedPalletToNodeRatio;
    private int palletsToPlace;
    private float palletJacking;

    /// <summary>
    /// Spawns one random allowed formation at tile (wIndex, dIndex). Each extra object and box is
    /// offset by the tile position times 10, plus this palletJacking parameter on y (SpawnBoxes
    /// passes 0). Each box gets an item from its drop table and joins the room's box list. A shop
    /// room waits one frame first.
    /// </summary>
    private IEnumerator PlacePallet(int wIndex, int dIndex, Level lv, float palletJacking)
    {
        if (lv.levelType == LevelType.Shop)
        {
            yield return null;
        }

        int randomBoxPattern = Random.Range(0, _allowedPallets.Count);
        BoxFormationData data = _allBoxFormations[_allowedPallets[randomBoxPattern]];

        foreach (PalletableObjectData obj in data._otherObjects)
        {
            Debug.Log("Creating palletable object");
            GameObject newObject = _poolManager.GetPooledLevelObjectByType(obj._objectType);
            newObject.transform.position = obj._position + lv.transform.position + new Vector3(wIndex * floorPieceWidth, palletJacking, dIndex * floorPieceWidth);
            newObject.transform.eulerAngles = obj._eulerAngles;
            newObject.transform.parent = lv.transform;
            newObject.gameObject.SetActive(true);
        }

        foreach (BoxSaveData box in data._boxes)
        {
            Box newBox = _poolManager.GetPooledBoxByType(box._boxType).GetComponent<Box>();
            newBox.AssignNewItem(_itemManager.GenerateRandomItemTypeFromTable(newBox.dropTable));
            newBox.transform.position = box._position + lv.transform.position + new Vector3(wIndex * floorPieceWidth, palletJacking, dIndex * floorPieceWidth);
            newBox.transform.eulerAngles = box._eulerAngles;
            newBox.transform.parent = lv.transform;
            newBox.gameObject.SetActive(true);
            lv.allBoxesInLevel.Add(newBox);
        }
    }

    #endregion Box Spawning

    private IEnumerator onLevelEnteredRoutine;

    /// <summary>
    /// Restarts OnLevelEntered, stopping any run still in progress.
    /// </summary>
    private void OnLevelEnteredHandler(LevelType levelType)
    {
        if (onLevelEnteredRoutine != null)
        {
            StopCoroutine(onLevelEnteredRoutine);
        }
        onLevelEnteredRoutine = OnLevelEntered(levelType);
        StartCoroutine(onLevelEnteredRoutine);
    }

    /// <summary>
    /// Timer = gameSettings.timerAmount minus 5 seconds per player level, clamped between 60
    /// seconds and the start value. With 180 seconds, level 10 gives 130; level 30 gives 30, which
    /// is raised to 60.
    /// </summary>
    private void UpdateLevelTimer()
    {
        int lvl = _playerStats.statData.level;
        _playerStats.SetTimeTextAnimation(true);

        float startValue = _gameManager.gameSettings.timerAmount;
        float timeDecrease = 5;
        float minimum = 60f;
        currentLevelTimer = startValue - (timeDecrease * lvl);
        currentLevelTimer = Mathf.Clamp(currentLevelTimer, minimum, startValue);
        _playerStats.StartLevelTimer(currentLevelTimer);
    }

    /// <summary>
    /// Removes the oldest room, waiting until all its pooled objects are returned, then builds the
    /// room that follows the one entered. Entering a standard room restarts the timer and builds a
    /// shop; entering a shop builds a standard room.
    /// </summary>
    public IEnumerator OnLevelEntered(LevelType levelType)
    {
        Debug.Log("Room has been entered");

        // -- Destroy oldest level
        if (destroyOldestLevelRoutine != null) { StopCoroutine(destroyOldestLevelRoutine); }
        destroyOldestLevelRoutine = DestroyOldestLevel();
        StartCoroutine(destroyOldestLevelRoutine);
        while (!_isOldestLevelDestroyed)
        {
            yield return null;
        }
        //Create New Level Based On Last Level Type
        if (levelType == LevelType.Standard)
        {
            UpdateLevelTimer();

            if (storeLevelRoutine != null)
            {
                StopCoroutine(storeLevelRoutine);
            }
            storeLevelRoutine = CreateLevel(LevelType.Shop);
            StartCoroutine(storeLevelRoutine);
        }
        else if (levelType == LevelType.Shop)
        {

            if (standardLevelRoutine != null)
            {
                StopCoroutine(standardLevelRoutine);
            }
            standardLevelRoutine = CreateLevel(LevelType.Standard);
            StartCoroutine(standardLevelRoutine);

        }
    }

    private IEnumerator destroyOldestLevelRoutine;
    private bool _isOldestLevelDestroyed;

    /// <summary>
    /// Gathers pooled objects under the oldest room and returns them to the pool one per frame,
    /// then destroys the room and drops it from the list. _isOldestLevelDestroyed is cleared at the
    /// start so that OnLevelEntered waits for the whole sequence.
    /// </summary>
    private IEnumerator DestroyOldestLevel()
    {
        _isOldestLevelDestroyed = false;
        if (poolableObjects.Count > 0) { poolableObjects.Clear(); }
        poolableObjects = GetPooledObjectsInTransform(_levels[0].transform);
        if (poolableObjects.Count < 1) { Debug.LogWarning("No Ipoolable Objects were found In levels[0] transform!"); }
        else
        {
            foreach (IPoolable poolable in poolableObjects)
            {
                Debug.Log(poolable.ToString() + " Returned to pool.");
                poolable.OnReturnToPoolHandler();
                yield return null;
            }
        }
        Destroy(_levels[0].gameObject);
        _levels.RemoveAt(0);
        _isOldestLevelDestroyed = true;
    }

    /// <summary>
    /// Depth-first collection of IPoolable components on every descendant of t, not on t itself; a
    /// child's own component comes before those of its children.
    /// </summary>
    private List<IPoolable> GetPooledObjectsInTransform(Transform t)
    {
        List<IPoolable> pooledObjects = new List<IPoolable>();

        foreach (Transform child in t)
        {
            if (child.TryGetComponent<IPoolable>(out IPoolable poolable))
            {
                pooledObjects.Add(poolable);
            }

            if (child.childCount > 0)
            {
                foreach (IPoolable poolables in GetPooledObjectsInTransform(child))
                {
                    pooledObjects.Add(poolables);
                }
            }
        }
        return pooledObjects;
    }


    #endregion

    #region new shit
    public void OnKeyCollected()
    {
        OpenOutDoor();
    }

    /// <summary>
    /// On key pickup, this opens the in door of the oldest room's out hallway, while
    /// OpenHallwayOutDoor opens that hallway's out door after a room change. Both log an error and
    /// do nothing if CreateDoor found no LoadingHallway.
    /// </summary>
    private void OpenOutDoor()
    {
        LoadingHallway doorOut = _levels[0].outHallway;

        if (doorOut == null)
        {
            Debug.LogError("Can't Find OutHallway! Something seems terribly wrong!");
            return;
        }
        doorOut.OpenInDoor();
    }

    private void OpenHallwayOutDoor()
    {
        LoadingHallway hallwayDoor = _levels[0].outHallway;
        if (hallwayDoor == null)
        {
            Debug.LogError("Can't Find OutHallway! Something seems terribly wrong!");
            return;
        }
        hallwayDoor.OpenOutDoor();
    }
    #endregion

    #region NUKE

    private IEnumerator nukeRoutine;

    /// <summary>
    /// Restarts the nuke sequence if one is already running.
    /// </summary>
    public void ActivateNuke()
    {
        if (nukeRoutine != null)
        {
            StopCoroutine(nukeRoutine);
        }
        nukeRoutine = OnNuke();
        StartCoroutine(nukeRoutine);
    }

    /// <summary>
    /// Shakes the screen once, then calls OnNuke on each box of the oldest room, one box per frame.
    /// </summary>
    public IEnumerator OnNuke()
    {
        _screenShake.TriggerShake(0.6f, 0.25f);
        foreach (Box box in _levels[0].allBoxesInLevel)
        {
            box.OnNuke();
            yield return null;
        }
    }

    #endregion

    #region BFS
    /// <summary>
    /// Returns every unoccupied tile that is not 4-way connected to the first unoccupied tile found
    /// when scanning x, then z. On a 3 x 3 grid whose column x = 1 is fully occupied, the search
    /// starts at (0, 0), reaches only x = 0, and reports (2, 0), (2, 1) and (2, 2). Returns an
    /// empty list if every tile is occupied.
    /// </summary>
    public List<(int, int)> FindInaccessibleNodes(FloorNode[,] floorNodes)
    {
        int rows = floorNodes.GetLength(0);
        int cols = floorNodes.GetLength(1);

        // Visited array to keep track of visited FloorNodes
        bool[,] visited = new bool[rows, cols];
        List<(int, int)> inaccessibleNodes = new List<(int, int)>();

        // Directions for moving to neighbors
        int[] dX = { -1, 1, 0, 0 };
        int[] dY = { 0, 0, -1, 1 };

        bool IsValid(int x, int y)
        {
            // A neighbour is walkable only if it is inside the grid and not occupied, so pillars
            // act as walls.
            return x >= 0 && x < rows && y >= 0 && y < cols && !floorNodes[x, y]._occupied;
        }

        // BFS function to explore all accessible nodes
        void BFS(int startX, int startY)
        {
            Queue<(int, int)> queue = new Queue<(int, int)>();
            queue.Enqueue((startX, startY));
            // Marking tiles on enqueue rather than on dequeue keeps each tile in the queue at most
            // once.
            visited[startX, startY] = true;

            while (queue.Count > 0)
            {
                var (x, y) = queue.Dequeue();

                // Check all four possible directions for neighbors
                for (int i = 0; i < 4; i++)
                {
                    int newX = x + dX[i];
                    int newY = y + dY[i];

                    if (IsValid(newX, newY) && !visited[newX, newY])
                    {
                        visited[newX, newY] = true;
                        queue.Enqueue((newX, newY));
                    }
                }
            }
        }

        // Start BFS from the first unoccupied node
        bool bfsStarted = false;
        // The outer condition ends the x loop once the inner break has started a search, so only
        // one region is explored.
        for (int x = 0; x < rows && !bfsStarted; x++)
        {
            for (int y = 0; y < cols; y++)
            {
                if (!floorNodes[x, y]._occupied)
                {
                    BFS(x, y);
                    bfsStarted = true;
                    break;
                }
            }
        }

        // Check for inaccessible nodes
        for (int x = 0; x < rows; x++)
        {
            for (int y = 0; y < cols; y++)
            {
                // Occupied tiles are left out, so the list holds only free tiles in regions other
                // than the searched one.
                if (!visited[x, y] && !floorNodes[x, y]._occupied)
                {
                    inaccessibleNodes.Add((x, y));
                }
            }
        }

        return inaccessibleNodes;
    }

    #endregion
    public enum DoorType { DoorIn, DoorOut }
    public enum WallType { Left, Back, Right, Front }
    /// <summary>
    /// Signature of OnRoomEntered; listeners receive the type of the room concerned.
    /// </summary>
    public delegate void RoomTriggerEventHandler(LevelType levelType);
}
