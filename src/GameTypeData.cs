/*
 * Editor-created asset listing the largest pool size for each pooled object kind. The sizes are
 * grouped under inspector headers into bullets, boxes, items, level pieces, store upgrades and
 * enemies. The class holds plain counts and has no logic of its own.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewGameTypeData", menuName = "ScriptableObjects/GameTypeData")]
public class GameTypeData : ScriptableObject
{
    [Header("Max Bullet Pool Amounts")]
    public int PlayerBullet;
    public int EnemyBullet;
    public int EnemyBomb;
    public int BatWave;
    public int ChainLightning;
    public int StickyBomb;
    public int GhostBullet;
    public int BulletDeathParticles;
    [Space]
    [Header("Max Box Pool Amounts")]
    public int Wooden;
    public int LargeWooden;
    public int Metal;
    public int LargeMetal;
    public int Growing;
    public int Black;
    public int LargeBlack;
    public int Ice;
    public int LargeIce;
    public int Gold;
    public int SpawnGreen;
    public int SpawnBlue;
    public int SpawnRed;
    public int SpawnBlack;
    public int SpawnGold;
    public int Green;
    public int Shrinking;
    public int Splitting;

    public int Metal2;
    public int Metal3;
    public int Metal4;
    public int Metal5;

    public int Balloon;
    public int Bat;
    public int BatV2;
    public int BalloonV2;

    public int FloatyTank;
    [Space]
    [Header("Max Item Pool Amounts")]
    public int Cash;
    public int Key;
    public int Bomb;
    public int Frenzy;
    public int Multiplier;
    public int Nuke;
    public int Time;
    public int SuperCash;
    [Space]
    [Header("Max Level Pool Amounts")]
    public int Floor;
    public int Door;
    public int SpinningBlade;
    public int RaisedFloor;
    public int Barrier;
    public int Bridge;
    public int Platform;
    public int Sign;
    public int Wall;
    public int WallHalf;

    [Space]
    [Header("Max Store Pool Amounts")]
    public int Instagib;
    public int DoubleStrike;
    public int ComboKing;
    public int Homerun;
    public int Baseballs;
    public int Energize;
    public int BurstFire;
    public int BouncingBullets;
    public int MeteorBullets;
    public int PowerShot;
    public int SuperCharge;
    public int StickyGrenades;
    public int Armor;
    public int MoveSpeed;
    public int ActionSpeed;
    public int MaxDamage;
    public int AmmoClip;
    public int Magnet;
    [Space]
    [Header("Max Enemy Pool Amounts")]
    public int GreenEnemy;
    public int BlueEnemy;
    public int RedEnemy;
    public int BlackEnemy;
    public int GoldEnemy;
}
