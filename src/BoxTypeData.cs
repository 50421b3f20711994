/*
 * Editor-created asset for one box type: its drop table, score, combo time, health, scale and
 * colours.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBoxTypeData", menuName = "ScriptableObjects/BoxTypeData")]
public class BoxTypeData : ScriptableObject
{
    public BoxType type;
    public DropTable dropTable;

    public int score;
    public int comboTime;
    
    public float health = 1;
    public int scale = 1;

    public Color[] colors;
}
