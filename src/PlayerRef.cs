/*
 * Holds a player's sprites, colliders and health, and applies its current colour layer.
 * RefreshLayer first pushes nearby obstructs using the player's old layer, then moves the player
 * one layer up or down as clamped by GameConfig, then recolours its sprites and sets collider
 * exclusions. Health changes go through the Health setter, which ends the game at zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using TMPro;

public class PlayerRef : MonoBehaviour
{
    public List<SpriteRenderer> spriteRenderers;
    public Collider2D groundCheckCollider;
    public Collider2D sameLayerCollider;

    private int m_health;
    public int maxHealth = 3;

    public int Health
    {
        get { return m_health; }
        set
        {
            // Reaching zero hands this object to GameEnd, which acts only on its first call.
            m_health = Mathf.Clamp(value, 0, maxHealth);
            if (m_health <= 0)
            {
                GameConfig.ConfigInst.GameEnd(gameObject);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        _RefreshLayer();
        // Assigned to the field directly, which bypasses the setter's game-over check.
        m_health = maxHealth;
    }

    private void _RefreshLayer()
    {
        Color newColor = GameConfig.ConfigInst.GetColorByLayer(gameObject.layer);
        string layerName = LayerMask.LayerToName(gameObject.layer);
        foreach (var spriteRender in spriteRenderers)
        {
            spriteRender.material.SetColor("_Color", newColor);
            // Each sprite's object also takes the player's layer.
            spriteRender.gameObject.layer = gameObject.layer;
            spriteRender.sortingLayerName = layerName;
        }

        // The same-layer collider ignores the other two colour layers; the else branch covers Dark
        // and any other layer.
        if(layerName == GameConfig.LAYER_NAME_LIGHT)
        {
            sameLayerCollider.excludeLayers = (1 << GameConfig.LAYER_INDEX_DARK) | 
                (1 << GameConfig.LAYER_INDEX_MIDDLE);
        }
        else if(layerName == GameConfig.LAYER_NAME_MIDDLE)
        {
            sameLayerCollider.excludeLayers = (1 << GameConfig.LAYER_INDEX_DARK) |
                (1 << GameConfig.LAYER_INDEX_LIGHT);
        }
        else
        {
            sameLayerCollider.excludeLayers = (1 << GameConfig.LAYER_INDEX_MIDDLE) |
                (1 << GameConfig.LAYER_INDEX_LIGHT);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void _RefreshObstructLayers(bool isAddLayer)
    {
        // Every collider within 1 unit, on any layer, is checked, and only Obstructs on a
        // different layer are asked to change.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, 1f);
        foreach (var collider in colliders)
        {
            if (collider == null)
                continue;
            Obstruct obstruct = collider.GetComponent<Obstruct>();
            if (obstruct && collider.gameObject.layer != gameObject.layer)
            {
                obstruct.ChangeLayer(gameObject.layer, isAddLayer);
            }
        }
    }

    public void RefreshLayer(bool isAddLayer)
    {
        _RefreshObstructLayers(isAddLayer);

        int newLayerIndex = isAddLayer ? gameObject.layer + 1 : gameObject.layer - 1;
        gameObject.layer = GameConfig.ConfigInst.GetLayer(newLayerIndex);

        _RefreshLayer();
    }

    public void TakeDamage()
    {
        Health -= 1;
        UIManager.Instance.UpdateHeart(this);
    }
}
