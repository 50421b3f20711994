/*
 * Editor-created asset for one formation: each box's position, rotation and type, other placed
 * objects, and a minimum and maximum level.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBoxFormation", menuName = "ScriptableObjects/BoxFormation")]
public class BoxFormationData : ScriptableObject 
{
    public int _minLevel;
    public int _maxLevel;

    public BoxSaveData[] _boxes;
    public PalletableObjectData[] _otherObjects;
}

[System.Serializable]
public class BoxSaveData
{
    public Vector3 _eulerAngles;
    public Vector3 _position;
    public BoxType _boxType;
}
