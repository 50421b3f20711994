/*
 * Holds a minimum and maximum level pair set in the inspector.
 */
using UnityEngine;
public class Pallet : MonoBehaviour
{
    public int _minLevel;
    public int _maxLevel;
}
