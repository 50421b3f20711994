/*
 * Editor-created asset for one store upgrade: a localized name and description, a weight, its
 * upgrade type, a price array, an increase amount and a sprite.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenuAttribute(fileName = "NewStoreTypeData", menuName = "ScriptableObjects/StoreTypeData")]
public class StoreTypeData : ScriptableObject
{
    public LocalizedString localizedName;
    public int weight;
    public LocalizedString localizedDiscription;

    [Space]
    public UpgradeType type;

    public int[] price;
    public int increase;

    public Sprite sprite;
}
