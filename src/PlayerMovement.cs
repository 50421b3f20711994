/*
 * Drives a first-person character every frame. Move and look input come from a Rewired player, or
 * from values pushed in by mobile controls. It moves a CharacterController with gravity and
 * jumping, turns the body left and right, and tilts a separate view transform up and down. All
 * movement state lives in the serializable ControlSettings struct and is reached through thin
 * wrapper properties. Final speed is MaxSpeed plus upgrade, melee and frenzy bonuses, clamped to a
 * ceiling from the game settings.
 */
using UnityEngine;

using Rewired;

public class PlayerMovement : GameAssets
{
    private static PlayerMovement instance;

    [SerializeField]
    private Transform viewTransform;
    /// <summary>
    /// Kept as a struct field, not a property, so the wrappers below can write members such as
    /// moveDirection.x in place instead of on a copy.
    /// </summary>
    public ControlSettings controlSettings;
    [SerializeField]
    private float mobileLookMultiplier;

    ImpactReceiver impactReceiver;

    // Components
    Rigidbody rb;
    CharacterController cc;
    Vector2 mobileMoveInput, mobileLookInput;

    #region Main Methods
    internal static PlayerMovement Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PlayerMovement>();
            }
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (!_gameManager.IsGameReady) return;
        if (PokiUnitySDK.Instance.isShowingAd) return;

        // Move runs before Look, so this frame's movement uses the facing left by the previous
        // frame's look input.
        Move();
        Look();
    }



    public void Reset()
    {
        IsGrounded = false;
        IsMoving = false;
        IsJumping = false;
        MaxSpeed = 1;
        // Disabling the controller lets the direct position write below take effect instead of
        // being overridden by the CharacterController.
        CC.enabled = false;

        FallIncrease = 0;
        MoveDirection = Vector3.zero;

        Vector3 spawnPoint = new Vector3(5, 1.1f, 5);
        transform.position = spawnPoint;

        Vector3 rotation = new Vector3( 0, 45, 0 );
        transform.rotation = Quaternion.Euler(rotation);
    }

    #endregion

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (IsJumping)
        {
            // Ends a jump only when the contact point is lower than the capsule bottom plus one
            // unit, so wall hits higher up keep IsJumping set.
            if (hit.point.y < cc.bounds.min.y + 1)
            {
                IsJumping = false;
            }
        }

    }
    public void IncreaseMaxSpeed()
    {
        int level = _upgradeManager.MoveSpeedLevel;
        // Example: moveSpeedBase 0.1 at level 3 gives 0.3, so MaxSpeed becomes 1.3; level 0 gives
        // 1, the value Reset uses.
        float increase = _gameManager.gameSettings.moveSpeedBase * level;
        float multiplier = 1 + increase;
        MaxSpeed = multiplier;
    }
    #region Controller Method functions

    private void Move()
    {
        // Normalizing keeps diagonal input at length 1, so moving diagonally is no faster than
        // moving straight.
        Vector2 input = !MobileActive ? MoveInput.normalized : MobileMoveInput.normalized;
        IsMoving = input.magnitude > 0 && !IsJumping;

        Vector2 moveDirection = input * MovementSpeed;
        // Only X and Z are overwritten each frame; Y carries jump and gravity velocity from frame
        // to frame.
        MoveDirectionX = moveDirection.x;
        MoveDirectionZ = moveDirection.y;



        MoveDirection = transform.TransformDirection(MoveDirection);

        // FallIncrease grows by deltaTime*FallRate on every airborne frame and resets to 0 on the
        // ground, so a fall speeds up the longer it lasts. Example: FallRate 2, GravityForce 10
        // and deltaTime 0.02 take 0.008 off Y on the first frame and 0.016 on the next.
        float grav = IsGrounded ? (FallIncrease = 0) : (FallIncrease += deltaTime * FallRate);
        float fallRate = GravityForce * grav * deltaTime;
        MoveDirectionY -= IsGrounded ? 0 : fallRate;

        // Only contact from below counts as grounded, and that result decides whether gravity
        // applies on the next frame.
        IsGrounded = (CC.Move(MoveDirection * deltaTime * clampedTotalSpeed) & CollisionFlags.Below) != 0;
    }



    private void Look()
    {
        // In the store, pitch is cleared and both body and view turn back toward identity at 100
        // degrees per unit of deltaTime.
        if (_storeManager.PlayerInStore)
        {
            if (controlSettings.lookRotation.magnitude > 0) controlSettings.lookRotation = Vector2.zero;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.identity, deltaTime * 100);
            viewTransform.transform.rotation = Quaternion.RotateTowards(viewTransform.transform.rotation, Quaternion.identity, deltaTime * 100);
            return;
        }
        Vector2 input = !MobileActive ? LookInput : MobileLookInput;
        // Mobile look uses the change since the previous frame's touch value, so rotation follows
        // finger motion; other input is used as given.
        Vector2 mobileInput = MobileActive? MobileLookInput - oldMobileLookInput : input;
        // When the touch value drops to zero, the baseline is cleared so the next touch starts
        // fresh instead of jumping.
        if (MobileActive) { if (MobileLookInput.magnitude == 0) { oldMobileLookInput = Vector2.zero; return; } }
        if (mobileInput != Vector2.zero)
        {
            // Yaw is not accumulated here: lookRotation.x holds only this frame's turn, and the
            // body transform keeps the total.
            float xSens = controlSettings.lookRotation.x = controlSettings.lookSensitivity.x * mobileInput.x;
            if (MobileActive) xSens *= mobileLookMultiplier;
            transform.Rotate(0, xSens, 0);

            float ySens = controlSettings.lookSensitivity.y * mobileInput.y * (_pauseManager.IsInverted ? -1 : 1);
            if (MobileActive) ySens *= mobileLookMultiplier;
            controlSettings.lookRotation.y += ySens;
            // Pitch accumulates within ±lookRotationClamp. Example: clamp 80, pitch 75 and a delta
            // of 10 give 85, which is clamped to 80, so the view gets a local X angle of -80.
            controlSettings.lookRotation.y = Mathf.Clamp(controlSettings.lookRotation.y, -controlSettings.lookRotationClamp, controlSettings.lookRotationClamp);
            Vector3 look = new(-controlSettings.lookRotation.y, 0, 0);
            viewTransform.transform.localEulerAngles = look;
        }
        if (MobileActive) oldMobileLookInput = input;
    }

    private Vector2 oldMobileLookInput = Vector2.zero;

    public void MobileJump()
    {
        // Further presses are ignored until OnControllerColliderHit clears IsJumping.
        if (IsJumping) return;
        // Sets upward velocity directly; gravity in Move then wears it down.
        MoveDirectionY = JumpForce;
        IsJumping = true;
    }

    public void MobileMove(Vector2 input)
    {
        MobileMoveInput = input;
    }

    public void MobileLook(Vector2 input)
    {
        MobileLookInput = input;
    }
    #endregion


    #region Getters & Setters
    private Vector2 MobileMoveInput
    {
        get => mobileMoveInput;
        set => mobileMoveInput = value;
    }

    private Vector2 MobileLookInput
    {
        get => mobileLookInput;
        set => mobileLookInput = value;
    }

    public CharacterController CC
    {
        get
        {
            if (!cc)
                cc = GetComponent<CharacterController>();
            return cc;
        }
    }

    private Rigidbody RB
    {
        get
        {
            if (!rb)
                rb = GetComponent<Rigidbody>();
            return rb;
        }
    }

    /// <summary>
    /// Reading this property also copies the raw axes into controlSettings.rawInput; without a
    /// Rewired player it returns zero.
    /// </summary>
    private Vector2 MoveInput => inputPlayer != null ? controlSettings.rawInput = new Vector2(inputPlayer.GetAxisRaw("MoveHorizontal"), inputPlayer.GetAxisRaw("MoveVertical")) : Vector2.zero;
    private Vector2 LookInput => inputPlayer != null ? new Vector2(inputPlayer.GetAxis("LookHorizontal"), inputPlayer.GetAxis("LookVertical")) : Vector2.zero;
    private Vector3 MoveDirection { get => controlSettings.moveDirection; set => controlSettings.moveDirection = value; }
    private float MoveDirectionX { get => controlSettings.moveDirection.x; set => controlSettings.moveDirection.x = value; }
    private float MoveDirectionY { get => controlSettings.moveDirection.y; set => controlSettings.moveDirection.y = value; }
    private float MoveDirectionZ { get => controlSettings.moveDirection.z; set => controlSettings.moveDirection.z = value; }
    public bool IsMoving { get => controlSettings.isMoving; set => controlSettings.isMoving = value; }
    private bool IsJumping { get => controlSettings.isJumping; set => controlSettings.isJumping = value; }
    private bool IsGrounded { get => controlSettings.isGrounded; set => controlSettings.isGrounded = value; }

    public float MovementSpeed => controlSettings.movementSpeed;
    public float MaxSpeed { get => controlSettings.maxSpeed; set => controlSettings.maxSpeed = value; }
    private float JumpForce => controlSettings.jumpForce;
    private float GravityForce => controlSettings.gravityForce;
    private float FallRate => controlSettings.fallRate;
    private float FallIncrease { get => controlSettings.fallIncrease; set => controlSettings.fallIncrease = value; }
    public float SensitivityX { get => controlSettings.lookSensitivity.x; set => controlSettings.lookSensitivity.x = value; }
    public float SensitivityY { get => controlSettings.lookSensitivity.y; set => controlSettings.lookSensitivity.y = value; }
    public ImpactReceiver _ImpactReciever
    {
        get
        {
            if (impactReceiver == null)
            {
                impactReceiver = GetComponent<ImpactReceiver>();
            }
            return impactReceiver;
        }
    }

    int energizeSpeedLevel => _upgradeManager.EnergizeLevel;
    float energizeSpeedIncrease => _gameManager.gameSettings.energizeSpeedBase * energizeSpeedLevel;
    float upgradeSpeed => MaxSpeed + (_meleeWeapon.IsEquipped ? energizeSpeedIncrease : 0);
    float frenzySpeed => upgradeSpeed + _gameManager.gameSettings.frenzyMoveIncrease;
    float totalMovementspeed => !_upgradeManager.FrenzyActive ? upgradeSpeed : frenzySpeed;
    /// <summary>
    /// Example: MaxSpeed 1.3 plus energizeSpeedBase 0.2 at level 2 with melee equipped gives 1.7;
    /// frenzy adds 0.5 for 2.2; clampMaxSpeedBase 2 caps it at 2.
    /// </summary>
    public float clampedTotalSpeed => Mathf.Clamp(totalMovementspeed, 0, _gameManager.gameSettings.clampMaxSpeedBase);

    #endregion

    [System.Serializable]
    public struct ControlSettings
    {
        [Header("[States]")]
        public bool isJumping;
        public bool isGrounded;
        public bool isMoving;


        [Space]
        [Header("[Movement]")]
        public Vector2 rawInput;
        public Vector3 moveDirection;

        [Space]
        public float movementSpeed;
        public float maxSpeed;

        public float dashReduceSpeed;
        public float jumpForce;
        public float fallRate;
        public float fallIncrease;
        public float gravityForce;

        [Space]
        [Header("[Look]")]
        public Vector2 lookInput;
        public Vector3 lookRotation;

        [Space]
        public Vector2 lookSensitivity;
        public float lookRotationClamp;
    }
}
