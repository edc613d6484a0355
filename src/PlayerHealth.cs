/*
 * Tracks hit points, grants a short invincibility window after each non-lethal hit, and reports
 * every change through UnityEvents. TakeDamage and Heal clamp health to 0..maxHealth and pass the
 * signed change to onHealthChanged. Reaching zero through TakeDamage or SetHealth calls Die once,
 * and Respawn clears the dead flag and refills health. Invincibility runs as a coroutine, which
 * also starts a flashing coroutine when a SpriteRenderer is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The change argument is signed, so a hit from 3 to 2 reports -1.
/// </summary>
[System.Serializable]
public class HealthChangeEvent : UnityEvent<int, int, int> { } // 当前血量, 最大血量, 变化值

public class PlayerHealth : MonoBehaviour
{
    [Header("血量设置")]
    [SerializeField] private int maxHealth = 3;
    [SerializeField] private int currentHealth;
    [Header("无敌时间")]
    [SerializeField] private float invincibilityTime = 1.0f;
    private bool isInvincible = false;

    // 事件
    [Header("事件")]
    public HealthChangeEvent onHealthChanged;
    public UnityEvent onDamageTaken;
    public UnityEvent onDeath;
    public UnityEvent onHealthRestored;

    // 状态
    [Header("状态")]
    public bool isDead = false;

    private void Start()
    {
        // 初始化
        currentHealth = maxHealth;
        onHealthChanged?.Invoke(currentHealth, maxHealth, 0);
    }


    /// <summary>
    /// 受到伤害
    /// </summary>
    /// <param name="damage">伤害值</param>
    /// <param name="damageSource">伤害来源</param>
    public void TakeDamage(int damage, GameObject damageSource = null)
    {
        // Hits are ignored while dead or invincible, so repeated hits inside the window neither
        // lower health nor start another invincibility coroutine.
        if (isDead || isInvincible) return;

        int oldHealth = currentHealth;
        // The reported change comes from the clamped value: at 1 health, taking 5 damage reports
        // -1, not -5.
        currentHealth = Mathf.Clamp(currentHealth - damage, 0, maxHealth);
        int changeAmount = currentHealth - oldHealth;

        Debug.Log($"{gameObject.name} 受到 {damage} 点伤害，当前血量: {currentHealth}/{maxHealth}");

        // 触发事件
        onHealthChanged?.Invoke(currentHealth, maxHealth, changeAmount);
        onDamageTaken?.Invoke();

        // 检查是否死亡
        if (currentHealth <= 0)
        {
            // A lethal hit skips invincibility, and the dead check above keeps later hits from
            // reaching Die again.
            Die();
        }
        else
        {
            // 启动无敌时间
            StartCoroutine(InvincibilityCoroutine());
        }
    }

    /// <summary>
    /// 恢复血量
    /// </summary>
    /// <param name="healAmount">恢复值</param>
    public void Heal(int healAmount)
    {
        if (isDead) return;

        int oldHealth = currentHealth;
        currentHealth = Mathf.Clamp(currentHealth + healAmount, 0, maxHealth);
        int changeAmount = currentHealth - oldHealth;

        // Events fire only when health actually rose, so healing at full health stays silent.
        if (changeAmount > 0)
        {
            Debug.Log($"{gameObject.name} 恢复 {healAmount} 点血量，当前血量: {currentHealth}/{maxHealth}");

            // 触发事件
            onHealthChanged?.Invoke(currentHealth, maxHealth, changeAmount);
            onHealthRestored?.Invoke();
        }
    }

    /// <summary>
    /// 直接设置血量
    /// </summary>
    /// <param name="newHealth">新血量</param>
    public void SetHealth(int newHealth)
    {
        // Unlike TakeDamage, this ignores the dead and invincible flags and always fires
        // onHealthChanged, even with a zero change. Setting health above zero while dead does not
        // clear isDead; only Respawn does.
        int oldHealth = currentHealth;
        currentHealth = Mathf.Clamp(newHealth, 0, maxHealth);
        int changeAmount = currentHealth - oldHealth;

        // 触发事件
        onHealthChanged?.Invoke(currentHealth, maxHealth, changeAmount);

        // 检查是否死亡
        if (currentHealth <= 0 && !isDead)
        {
            Die();
        }
    }

    /// <summary>
    /// 死亡
    /// </summary>
    private void Die()
    {
        isDead = true;

        Debug.Log($"{gameObject.name} 已死亡");

        // 触发死亡事件
        onDeath?.Invoke();
    }

    /// <summary>
    /// 复活
    /// </summary>
    public void Respawn()
    {
        isDead = false;
        currentHealth = maxHealth;

        // 触发事件
        onHealthChanged?.Invoke(currentHealth, maxHealth, 0);

        Debug.Log($"{gameObject.name} 已复活");
    }

    /// <summary>
    /// 无敌时间协程
    /// </summary>
    private IEnumerator InvincibilityCoroutine()
    {
        isInvincible = true;

        // 闪烁效果（可选）
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            StartCoroutine(FlashEffect(spriteRenderer));
        }

        yield return new WaitForSeconds(invincibilityTime);

        isInvincible = false;

        Debug.Log($"{gameObject.name} 无敌状态结束");
    }

    /// <summary>
    /// 闪烁效果协程
    /// </summary>
    private IEnumerator FlashEffect(SpriteRenderer spriteRenderer)
    {
        Color originalColor = spriteRenderer.color;
        float flashDuration = 0.1f;
        // With the defaults, 1.0 / 0.1 floors to 10 steps that alternate between translucent white
        // and the original colour. The original colour is restored at the end whatever the count.
        int flashCount = Mathf.FloorToInt(invincibilityTime / flashDuration);

        for (int i = 0; i < flashCount; i++)
        {
            // 闪白色
            spriteRenderer.color = i % 2 == 0 ? new Color(1, 1, 1, 0.3f) : originalColor;
            yield return new WaitForSeconds(flashDuration);
        }

        // 恢复原色
        spriteRenderer.color = originalColor;
    }

    /// <summary>
    /// 获取当前血量
    /// </summary>
    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    /// <summary>
    /// 获取最大血量
    /// </summary>
    public int GetMaxHealth()
    {
        return maxHealth;
    }

    /// <summary>
    /// 获取血量百分比
    /// </summary>
    public float GetHealthPercentage()
    {
        // Health is cast to float before dividing, so 2 of 3 returns about 0.667 rather than 0.
        return (float)currentHealth / maxHealth;
    }

    /// <summary>
    /// 是否处于无敌状态
    /// </summary>
    public bool IsInvincible()
    {
        return isInvincible;
    }

    // ========== 编辑器可调用的测试方法 ==========

    [ContextMenu("测试：造成1点伤害")]
    public void TestTakeDamage()
    {
        TakeDamage(1);
    }

    [ContextMenu("测试：恢复1点血量")]
    public void TestHeal()
    {
        Heal(1);
    }
}
