using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a game level containing information about its structure
/// and the available doors for connecting to other levels.
/// </summary>
public class Level : MonoBehaviour
{
    /// <summary>
    /// The width of the level in terms of floor piece units.
    /// </summary>
    public int width;

    /// <summary>
    /// The depth of the level in terms of floor piece units.
    /// </summary>
    public int depth;

    /// <summary>
    /// The height of the level in terms of game units.
    /// </summary>
    public int height;

    /// <summary>
    /// Reference to the entrance hallway for this level (if available).
    /// </summary>
    public LoadingHallway inHallway;

    /// <summary>
    /// Reference to the exit hallway for this level (if available).
    /// </summary>
    public LoadingHallway outHallway;

    /// <summary>
    /// The door index where the player enters the level.
    /// </summary>
    public int doorInIndex;

    /// <summary>
    /// The door index where the player exits the level.
    /// </summary>
    public int doorOutIndex;

    /// <summary>
    /// Holds information about each floor piece node within the level,
    /// including its type and occupancy status.
    /// </summary>
    public FloorNode[,] floorNodes;

    /// <summary>
    /// A list of all boxes present within the level.
    /// </summary>
    public List<Box> allBoxesInLevel;

    /// <summary>
    /// Describes the type of the level.
    /// </summary>
    public LevelType levelType;

    /// <summary>
    /// Calculates the position of the entrance door within the level's local Z-axis.
    /// </summary>
    /// <param name="floorPieceWidth">The width of the floor piece in units.</param>
    public Vector3 CalculateInDoorPos(float floorPieceWidth)
    {
        // Door indices count floor pieces along X; the entrance sits half a piece in front of row
        // 0, e.g. index 2 with width 4 gives (8, 0, -2).
        return new Vector3(doorInIndex * floorPieceWidth, 0, -floorPieceWidth / 2);
    }

    /// <summary>
    /// Calculates the position of the exit door within the level's local Z-axis.
   /// </summary>
    /// <param name="floorPieceWidth">The width of the floor piece in units.</param>    
    public Vector3 CalculateOutDoorPos(float floorPieceWidth)
    {
        // The exit sits half a piece beyond the last row, e.g. depth 5, index 1 and width 4 give
        // (4, 0, 18).
        return new Vector3(doorOutIndex * floorPieceWidth, 0, (depth-1) * floorPieceWidth + floorPieceWidth / 2);
    }
}

/// <summary>
/// Represents a single floor piece node within the level's grid layout.
/// </summary>
public struct FloorNode
{
    /// <summary>
    /// The type of the floor piece.
    /// </summary>
    public NodeType _nodeType;

    /// <summary>
    /// Whether the floor piece is occupied by any object.
    /// </summary>
    public bool _occupied;

    /// <summary>
    /// The game object representing the floor piece.
    /// </summary>
    public GameObject _floorPiece;

    /// <summary>
    /// Initializes a new floor node with the specified type and optional floor piece object.
    /// </summary>
    /// <param name="nodeType">The type of the floor node.</param>
   /// <param name="floorPiece">The optional game object representing the floor piece.</param>
    public FloorNode(NodeType nodeType, GameObject floorPiece = null)
    {
        _nodeType = nodeType;
        // New nodes always start unoccupied, whatever their type.
        _occupied = false;
        _floorPiece = floorPiece;
    }
}
