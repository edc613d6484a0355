/*
 * Moves whatever enters its trigger to a target transform after a short delay, then blocks further
 * teleports for a cooldown. A single flag gates the trigger from the start of the delay until the
 * cooldown ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Teleporter : MonoBehaviour
{
    [Header("传送设置")]
    [Tooltip("传送延迟（秒）")]
    public float teleportDelay = 0.1f;
    
    [Header("传送目标")]
    [Tooltip("拖拽目标位置到这里")]
    public Transform targetPosition;

    [Header("动画设置")]
    [Tooltip("拖拽Animation组件到这里")]
    public Animation idleAnimation;
    [Tooltip("动画剪辑名称")]
    public string idleClipName = "Idle";

    [Tooltip("冷却时间（防止重复传送）")]
    public float cooldownTime = 0.5f;

    private bool isOnCooldown = false;

    private void Start()
    {
        PlayIdleAnimation();
    }

    /// <summary>
    /// 播放待机动画
    /// </summary>
    private void PlayIdleAnimation()
    {
        if (idleAnimation != null && !string.IsNullOrEmpty(idleClipName))
        {
            idleAnimation.Play(idleClipName);
        }
    }

    /// <summary>
    /// 触发器进入事件
    /// </summary>
    /// <param name="other">进入的碰撞体</param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isOnCooldown || targetPosition == null)
            return;

        // Moves the GameObject that owns the entering collider.
        StartCoroutine(TeleportObject(other.gameObject));
    }

    /// <summary>
    /// 延迟传送并进入冷却
    /// </summary>
    /// <param name="obj">被传送的物体</param>
    private IEnumerator TeleportObject(GameObject obj)
    {
        // The flag is raised before waiting, so with the defaults anything that enters during the
        // next 0.6 s (0.1 s delay plus 0.5 s cooldown) is ignored.
        isOnCooldown = true;

        yield return new WaitForSeconds(teleportDelay);

        obj.transform.position = targetPosition.position;
        Debug.Log("传送已执行");

        yield return new WaitForSeconds(cooldownTime);

        isOnCooldown = false;
    }
}
