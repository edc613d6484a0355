/*
 * Moves a fired bullet at a fixed velocity each physics step and casts a short ray ahead of it to
 * find obstructs or players on its own layer. The shooter sets owner, shootDir and the layer
 * before Start runs, and Start colours the sprite from that layer. The first qualifying hit pushes
 * the target, destroys the bullet and damages a player.
 */
using UnityEngine;

public class BulletController : MonoBehaviour
{
    public Vector2 shootDir;
    private Rigidbody2D bulletRig;
    public SpriteRenderer sprite;
    public GameObject owner;

    public float speed = 10f;
    public float lifeTime = 2f;
    public float force = 10f;

    private void Start()
    {
        Destroy(gameObject, lifeTime);
        bulletRig = GetComponent<Rigidbody2D>();

        Color newColor = GameConfig.ConfigInst.GetColorByLayer(gameObject.layer);
        string layerName = LayerMask.LayerToName(gameObject.layer);
        if (sprite != null)
        {
            sprite.material.SetColor("_Color", newColor);
            sprite.sortingLayerName = layerName;
        }
    }

    private void OnDestroy()
    {
        // Reading sprite.material in Start made this bullet its own material copy, so it goes too.
        if (sprite != null)
            Destroy(sprite.material);
    }

    private void FixedUpdate()
    {
        bulletRig.velocity = speed * shootDir;
        _CheckShoot();
    }

    private void _CheckShoot()
    {
        // Only colliders on the bullet's own layer are tested. The owner is skipped, and only the
        // first Obstruct- or Player-tagged hit is handled.
        LayerMask shootMask = 1 << gameObject.layer;
        RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, shootDir, 0.5f, shootMask);
        foreach (var hit in hits)
        {
            if (hit.collider == null || hit.collider.gameObject == owner)
                continue;

            if (!hit.collider.CompareTag("Obstruct") && !hit.collider.CompareTag("Player"))
                continue;

            Rigidbody2D hitRig = hit.collider.GetComponent<Rigidbody2D>();
            if (hitRig != null)
            {
                Vector2 pushForce = shootDir * force;
                hitRig.AddForce(pushForce, ForceMode2D.Impulse);
            }

            // Destroy is deferred to the end of the frame, so the damage call below still runs.
            Destroy(gameObject);

            if (hit.collider.CompareTag("Player"))
            {
                hit.collider.GetComponentInParent<PlayerRef>().TakeDamage();
            }
            return;
        }
    }
}
