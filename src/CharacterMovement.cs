/*
 * Drives two players from Rewired input. Update reads each player's stick, jump, shoot and
 * layer-switch buttons, flips sprites and refreshes ground state, and FixedUpdate turns the stored
 * input into Rigidbody2D velocity. The two halves share per-player fields: Update writes the
 * target input and raises a jump flag, and the movement step consumes that flag and clears the
 * charge state. Grounding is recomputed at the end of each Update and also swaps the capsule's
 * physics material. Each shot spawns a bullet whose layer and direction come from the fire point's
 * parent.
 */
using UnityEngine;

public class CharacterMovement : MonoBehaviour
{
    [Header("角色配置相关")]
    public GameObject player_0;
    public GameObject player_1;
    public Transform UIManager;

    private Rewired.Player player0_Rewired;
    private Rewired.Player player1_Rewired;
    private Rigidbody2D player_0_Rig;
    private Rigidbody2D player_1_Rig;
    private PlayerRef player_0_Ref;
    private PlayerRef player_1_Ref;

    public PhysicsMaterial2D groundedPM;
    public PhysicsMaterial2D unGroundedPM;
    private CapsuleCollider2D player_0_Capsule;
    private CapsuleCollider2D player_1_Capsule;

    public Vector3 player_0_Input;
    public Vector3 player_1_Input;
    public Vector2 targetVelocity_0;
    public Vector2 targetVelocity_1;
    private float currentVelocity_0;
    private float currentVelocity_1;
    private Vector3 player_0_TargetInput;
    private Vector3 player_1_TargetInput;

    [Header("角色移动相关")]
    public float playerMoveSpeed = 5f;
    public float smoothTime_Start = 0.1f;
    public float smoothTime_End = 0.05f;
    public float turnThreshold = 0.1f;
    private bool player_0_FacingRight = true;
    private bool player_1_FacingRight;

    public bool player_0_OnGround;
    public bool player_1_OnGround;

    [Header("角色跳跃相关")]
    public float minJumpForce = 6f;
    public float maxJumpForce = 10f;
    public float minChargeTime = 0.05f;
    public float maxChargeTime = 0.5f;
    public float fireRate = 1f;

    private bool player_0_Jump;
    private bool player_1_Jump;
    private bool player_0_Charging;
    private bool player_1_Charging;
    private float player_0_ChargeTime;
    private float player_1_ChargeTime;

    [Header("角色地面判定")]
    public GameObject bulletPrefab;
    public Transform firePoint_0;
    public Transform firePoint_1;
    private float nextFireTime_0;
    private float nextFireTime_1;

    private void Start()
    {
        player0_Rewired = Rewired.ReInput.players.GetPlayer(0);
        player1_Rewired = Rewired.ReInput.players.GetPlayer(1);

        if (player0_Rewired == null)
            Debug.LogWarning("Player_0_Missing");
        if (player1_Rewired == null)
            Debug.LogWarning("Player_1_Missing");

        if (player_0 != null)
        {
            player_0_Rig = player_0.GetComponent<Rigidbody2D>();
            player_0_Ref = player_0.GetComponent<PlayerRef>();
        }
        if (player_1 != null)
        {
            player_1_Rig = player_1.GetComponent<Rigidbody2D>();
            player_1_Ref = player_1.GetComponent<PlayerRef>();
        }

        // Only player 1 is flipped at start, because its facing flag defaults to false; player 0's
        // scale is left as authored.
        ApplyInitialFacing(player_1.transform, player_1_FacingRight);

        player_0_Capsule = player_0.GetComponent<CapsuleCollider2D>();
        player_1_Capsule = player_1.GetComponent<CapsuleCollider2D>();
    }

    /// <summary>
    /// Keeps the scale's magnitude and sets only its sign, so calling it twice with the same flag
    /// changes nothing.
    /// </summary>
    private void ApplyInitialFacing(Transform playerTransform, bool facingRight)
    {
        if (playerTransform == null)
            return;

        Vector3 scale = playerTransform.localScale;
        scale.x = Mathf.Abs(scale.x) * (facingRight ? 1 : -1);
        playerTransform.localScale = scale;
    }

    private void Update()
    {
        if (player0_Rewired.GetButtonDown("Pause") || player1_Rewired.GetButtonDown("Pause"))
        {
            UIManager.GetComponent<UIManager>().PauseEvent();
        }

        player_0_Input = new Vector3(player0_Rewired.GetAxis("Move_Horizontal"), 0f, 0f);
        player_0_TargetInput = player_0_Input;
        HandleSimpleChargeJump(player0_Rewired, ref player_0_Charging, ref player_0_ChargeTime, ref player_0_Jump, player_0_OnGround, "Player_0");
        PlayerShoot(player0_Rewired, firePoint_0, ref nextFireTime_0, "Player_0");
        PlayerHenshin(player0_Rewired, "Player_0");
        PlayerSwitchAdd(player0_Rewired, "Player_0");
        PlayerSwitchMinus(player0_Rewired, "Player_0");
        HandleCharacterFlip(player_0_Input.x, ref player_0_FacingRight, player_0.transform);

        player_1_Input = new Vector3(player1_Rewired.GetAxis("Move_Horizontal"), 0f, 0f);
        player_1_TargetInput = player_1_Input;
        HandleSimpleChargeJump(player1_Rewired, ref player_1_Charging, ref player_1_ChargeTime, ref player_1_Jump, player_1_OnGround, "Player_1");
        PlayerShoot(player1_Rewired, firePoint_1, ref nextFireTime_1, "Player_1");
        PlayerHenshin(player1_Rewired, "Player_1");
        PlayerSwitchAdd(player1_Rewired, "Player_1");
        PlayerSwitchMinus(player1_Rewired, "Player_1");
        HandleCharacterFlip(player_1_Input.x, ref player_1_FacingRight, player_1.transform);

        // Grounding is updated after the jump handling above, so HandleSimpleChargeJump checks
        // presses against the previous frame's value.
        player_0_OnGround = _CheckOnGround(player_0);
        player_1_OnGround = _CheckOnGround(player_1);

        // Assigning sharedMaterial swaps in the asset itself rather than a per-object copy.
        player_0_Capsule.sharedMaterial = player_0_OnGround ? groundedPM : unGroundedPM;
        player_1_Capsule.sharedMaterial = player_1_OnGround ? groundedPM : unGroundedPM;
    }

    /// <summary>
    /// Runs a small charge state machine per player. A press while grounded starts charging from
    /// zero, and holding adds frame time. Once the charge passes maxChargeTime it is capped and the
    /// jump fires without waiting for release. On release the jump fires only if at least
    /// minChargeTime was charged; a shorter tap clears the charge and no jump happens. The movement
    /// step, not this method, consumes the flag and resets the charge fields.
    /// </summary>
    private void HandleSimpleChargeJump(Rewired.Player player, ref bool isCharging, ref float chargeTime, ref bool jumpFlag, bool isGrounded, string playerName)
    {
        if (player.GetButtonDown("Jump") && isGrounded)
        {
            isCharging = true;
            chargeTime = 0f;
        }

        if (isCharging && player.GetButton("Jump"))
        {
            chargeTime += Time.deltaTime;
            if (chargeTime > maxChargeTime)
            {
                chargeTime = maxChargeTime;
                jumpFlag = true;
            }
        }

        if (isCharging && player.GetButtonUp("Jump"))
        {
            isCharging = false;
            if (chargeTime >= minChargeTime)
            {
                jumpFlag = true;
                return;
            }
            chargeTime = 0f;
        }
    }

    /// <summary>
    /// Maps charge time linearly onto the jump range. With the defaults, 0.275 s gives (0.275 -
    /// 0.05) / 0.45 = 0.5 and a value of 8; anything under 0.05 s gives 6 and anything over 0.5 s
    /// gives 10. The movement step uses the result directly as upward velocity.
    /// </summary>
    private float CalculateJumpForce(float chargeTime)
    {
        float chargeRatio = (Mathf.Clamp(chargeTime, minChargeTime, maxChargeTime) - minChargeTime) / (maxChargeTime - minChargeTime);
        return Mathf.Lerp(minJumpForce, maxJumpForce, chargeRatio);
    }

    /// <summary>
    /// Sweeps the ground-check collider's bounding box 0.1 units down against the Ground layer and
    /// the player's current layer. Any hit not tagged Player counts as ground, so objects on the
    /// same layer can be stood on while colliders tagged Player are ignored.
    /// </summary>
    private bool _CheckOnGround(GameObject player)
    {
        Collider2D groundCheck = player.GetComponent<PlayerRef>().groundCheckCollider;
        LayerMask groundMask = (1 << GameConfig.LAYER_INDEX_GROUND) | (1 << player.layer);
        RaycastHit2D[] hits = Physics2D.BoxCastAll(groundCheck.bounds.center, groundCheck.bounds.size, 0f, Vector2.down, 0.1f, groundMask);
        foreach (var hit in hits)
        {
            if (hit.collider != null && !hit.collider.CompareTag("Player"))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Input inside the turnThreshold dead zone leaves facing unchanged. Otherwise it flips only
    /// when the input's sign disagrees with the current facing, so holding one direction does not
    /// flip every frame.
    /// </summary>
    private void HandleCharacterFlip(float horizontalInput, ref bool isFacingRight, Transform playerTransform)
    {
        if (Mathf.Abs(horizontalInput) < turnThreshold)
            return;

        if (horizontalInput > 0f && !isFacingRight)
        {
            FlipCharacter(true, ref isFacingRight, playerTransform);
            return;
        }

        if (horizontalInput < 0f && isFacingRight)
        {
            FlipCharacter(false, ref isFacingRight, playerTransform);
        }
    }

    private void FlipCharacter(bool faceRight, ref bool isFacingRight, Transform playerTransform)
    {
        isFacingRight = faceRight;
        if (playerTransform == null)
            return;

        Vector3 scale = playerTransform.localScale;
        scale.x = Mathf.Abs(scale.x) * (faceRight ? 1 : -1);
        playerTransform.localScale = scale;
    }

    /// <summary>
    /// Holding Shoot fires whenever the cooldown has passed: a shot at time 3 with fireRate 1
    /// blocks further shots until time 4. The fire point's first child is shown only while a shot
    /// is ready, so it stays hidden for that second.
    /// </summary>
    private void PlayerShoot(Rewired.Player player, Transform firePoint, ref float nextFireTime, string playerName = "Player")
    {
        if (player.GetButton("Shoot") && Time.time >= nextFireTime)
        {
            PlayerBulletShoot(firePoint);
            nextFireTime = Time.time + fireRate;
        }

        firePoint.GetChild(0).gameObject.SetActive(Time.time >= nextFireTime);
    }

    private void PlayerBulletShoot(Transform firePoint)
    {
        if (bulletPrefab == null || firePoint == null)
            return;

        // The owner is the PlayerRef object above the fire point, and the bullet skips colliders
        // on that exact object.
        GameObject ownerObj = firePoint.GetComponentInParent<PlayerRef>().gameObject;
        GameObject bulletObj = Instantiate(bulletPrefab, firePoint.position, firePoint.rotation);
        // The bullet takes the fire point parent's layer, which sets both its colour and the only
        // layer its ray checks.
        bulletObj.layer = firePoint.parent.gameObject.layer;

        BulletController bullet = bulletObj.GetComponent<BulletController>();
        bullet.owner = ownerObj;
        // The direction is the fire point's horizontal offset from its parent, which changes sign
        // when the character's scale is mirrored. It is not normalized, so its length also scales
        // bullet speed and push.
        bullet.shootDir = new Vector2(firePoint.position.x - firePoint.parent.position.x, 0f);
    }

    private void PlayerHenshin(Rewired.Player player, string playerName = "Player")
    {
        if (player.GetButtonDown("Henshin"))
        {
            Debug.Log(playerName + " Henshin");
        }
    }

    /// <summary>
    /// Routes the press by comparing Rewired player references, so the matching PlayerRef shifts
    /// one layer up; PlayerSwitchMinus does the same downward.
    /// </summary>
    private void PlayerSwitchAdd(Rewired.Player player, string playerName = "Player")
    {
        if (!player.GetButtonDown("Switch_Add"))
            return;

        if (player == player0_Rewired)
            player_0_Ref.RefreshLayer(true);
        if (player == player1_Rewired)
            player_1_Ref.RefreshLayer(true);

        Debug.Log(playerName + " Switch_Add");
    }

    private void PlayerSwitchMinus(Rewired.Player player, string playerName = "Player")
    {
        if (!player.GetButtonDown("Switch_Minus"))
            return;

        if (player == player0_Rewired)
            player_0_Ref.RefreshLayer(false);
        if (player == player1_Rewired)
            player_1_Ref.RefreshLayer(false);

        Debug.Log(playerName + " Switch_Minus");
    }

    private void FixedUpdate()
    {
        // Jump flags raised in Update wait until this next physics step to take effect.
        Player0Movement();
        Player1Movement();
    }

    private void Player0Movement()
    {
        // Smoothing starts from the rigidbody's horizontal velocity, so a bullet's push is kept.
        targetVelocity_0.x = player_0_Rig.velocity.x;
        // Input magnitude over 0.1 eases toward input times playerMoveSpeed using
        // smoothTime_Start; otherwise speed eases to rest using smoothTime_End. currentVelocity_0
        // carries SmoothDamp's rate from one step to the next.
        if (player_0_TargetInput.magnitude > 0.1f)
        {
            float targetSpeed = player_0_TargetInput.x * playerMoveSpeed;
            targetVelocity_0.x = Mathf.SmoothDamp(targetVelocity_0.x, targetSpeed, ref currentVelocity_0, smoothTime_Start);
        }
        else
        {
            targetVelocity_0.x = Mathf.SmoothDamp(targetVelocity_0.x, 0f, ref currentVelocity_0, smoothTime_End);
        }

        targetVelocity_0.y = player_0_Rig.velocity.y;

        // A jump sets upward velocity outright instead of adding to it, so a falling player gets
        // the full value. Clearing the charge fields here ends the charge started in Update.
        if (player_0_Jump)
        {
            Vector2 velocity = player_0_Rig.velocity;
            velocity.y = 0f;
            player_0_Rig.velocity = velocity;

            targetVelocity_0.y = CalculateJumpForce(player_0_ChargeTime);
            player_0_Charging = false;
            player_0_ChargeTime = 0f;
            player_0_Jump = false;
        }

        player_0_Rig.velocity = targetVelocity_0;
    }

    /// <summary>
    /// Same steps as Player0Movement, applied to player 1's fields.
    /// </summary>
    private void Player1Movement()
    {
        targetVelocity_1.x = player_1_Rig.velocity.x;
        if (player_1_TargetInput.magnitude > 0.1f)
        {
            float targetSpeed = player_1_TargetInput.x * playerMoveSpeed;
            targetVelocity_1.x = Mathf.SmoothDamp(targetVelocity_1.x, targetSpeed, ref currentVelocity_1, smoothTime_Start);
        }
        else
        {
            targetVelocity_1.x = Mathf.SmoothDamp(targetVelocity_1.x, 0f, ref currentVelocity_1, smoothTime_End);
        }

        targetVelocity_1.y = player_1_Rig.velocity.y;

        if (player_1_Jump)
        {
            Vector2 velocity = player_1_Rig.velocity;
            velocity.y = 0f;
            player_1_Rig.velocity = velocity;

            targetVelocity_1.y = CalculateJumpForce(player_1_ChargeTime);
            player_1_Charging = false;
            player_1_ChargeTime = 0f;
            player_1_Jump = false;
        }

        player_1_Rig.velocity = targetVelocity_1;
    }
}
