/*
 * Moves an obstruct back and forth along a patrol and lets players shift it across the colour
 * layers. Update walks it along m_dir and reverses at ledges or walls. ChangeLayer shifts its
 * layer by one, then _RefreshLayer recolours the sprite and limits which colour layers the
 * same-layer collider meets.
 */
using UnityEngine;

public class Obstruct : MonoBehaviour
{
    public float velocity;
    public Collider2D m_colliderOnSameLayer;

    private Vector3 m_dir = Vector3.right;

    private void Start()
    {
        _RefreshLayer();
    }

    private void Update()
    {
        // Translate defaults to local space, so the object's rotation affects the direction of
        // travel.
        transform.Translate(m_dir * velocity * Time.deltaTime);

        // No Ground within 1 unit below marks a ledge, and a Wall within 0.5 units ahead marks a
        // blocker; either one reverses direction.
        if (!Physics2D.Raycast(transform.position, Vector2.down, 1f, LayerMask.GetMask(GameConfig.LAYER_NAME_GROUND)))
        {
            m_dir = -m_dir;
        }

        if (Physics2D.Raycast(transform.position, m_dir, 0.5f, LayerMask.GetMask("Wall")))
        {
            m_dir = -m_dir;
        }
    }

    /// <summary>
    /// The obstruct only moves away from the pushing player's layer, and only when adding with the
    /// player below it or subtracting with the player above it. For example, a player on 6 adding
    /// to an obstruct on 7 moves it to 8. A result outside the three colour layer names destroys
    /// the obstruct.
    /// </summary>
    public void ChangeLayer(int playerLayerIndex, bool isAddLayer)
    {
        int newLayer = gameObject.layer;
        if (playerLayerIndex == newLayer)
            return;

        if (isAddLayer && playerLayerIndex < newLayer)
            newLayer++;
        else if (!isAddLayer && playerLayerIndex > newLayer)
            newLayer--;
        else
            return;

        string layerName = LayerMask.LayerToName(newLayer);
        if (layerName != GameConfig.LAYER_NAME_DARK && layerName != GameConfig.LAYER_NAME_MIDDLE && layerName != GameConfig.LAYER_NAME_LIGHT)
        {
            Destroy(gameObject);
            return;
        }

        gameObject.layer = newLayer;
        _RefreshLayer();
    }

    private void _RefreshLayer()
    {
        Color newColor = GameConfig.ConfigInst.GetColorByLayer(gameObject.layer);
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        string layerName = LayerMask.LayerToName(gameObject.layer);
        if (spriteRenderer != null)
        {
            spriteRenderer.material.SetColor("_Color", newColor);
            spriteRenderer.sortingLayerName = layerName;
        }

        if (layerName == GameConfig.LAYER_NAME_LIGHT)
        {
            m_colliderOnSameLayer.excludeLayers = (1 << GameConfig.LAYER_INDEX_DARK) |
                (1 << GameConfig.LAYER_INDEX_MIDDLE);
        }
        else if (layerName == GameConfig.LAYER_NAME_MIDDLE)
        {
            m_colliderOnSameLayer.excludeLayers = (1 << GameConfig.LAYER_INDEX_DARK) |
                (1 << GameConfig.LAYER_INDEX_LIGHT);
        }
        else
        {
            m_colliderOnSameLayer.excludeLayers = (1 << GameConfig.LAYER_INDEX_MIDDLE) |
                (1 << GameConfig.LAYER_INDEX_LIGHT);
        }
    }
}
