/*
 * Exposes a lazily found scene instance holding the transforms where shop items are shown, three
 * slots by default.
 */
using TMPro;
using UnityEngine;

public class ShopDisplay : MonoBehaviour
{
    private static ShopDisplay instance;

    internal static ShopDisplay Instance
    {
        get
        {
            if (!instance) { instance = FindObjectOfType<ShopDisplay>(); }
            return instance;
        }
    }
    public Transform[] itemDisplayPositions = new Transform[3];
}
