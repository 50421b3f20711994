/*
 * Marks a scene object's level object type, and the serializable class records type, position and
 * Euler rotation.
 */
using UnityEngine;
public class PalletableObject : MonoBehaviour
{
    public LevelObjectType _objectType;
}

[System.Serializable]
public class PalletableObjectData
{
    public Vector3 _eulerAngles;
    public Vector3 _position;
    public LevelObjectType _objectType;
}
