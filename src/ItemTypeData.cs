/*
 * Editor-created asset that pairs an item type with its score and the sprite ItemPop shows for it.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewItemTypeData", menuName = "ScriptableObjects/StoreItemData")]
public class ItemTypeData : ScriptableObject
{
    public ItemType type;

    [Space]
    public int score;

    public Sprite sprite;
}
