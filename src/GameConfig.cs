/*
 * Holds scene-wide settings in a single persistent instance: the layer-to-colour table, the layer
 * constants, clamping of layer switches, and a one-shot game-over hook.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapLayerColor
{
    public LayerMask layer;
    public Color color;
}

public class GameConfig : MonoBehaviour
{
    private static GameConfig _configInst;
    public static GameConfig ConfigInst { get { return _configInst; } }

    [Header("图层指定颜色")]
    [SerializeField]
    public List<MapLayerColor> mapLayerColors = new List<MapLayerColor>();
    public Transform deadLineTrans;

    public const string LAYER_NAME_LIGHT = "Light";
    public const string LAYER_NAME_MIDDLE = "Middle";
    public const string LAYER_NAME_DARK = "Dark";
    public const string LAYER_NAME_GROUND = "Ground";

    public const int LAYER_INDEX_LIGHT = 6;
    public const int LAYER_INDEX_MIDDLE = 7;
    public const int LAYER_INDEX_DARK = 8;
    public const int LAYER_INDEX_GROUND = 9;

    /// <summary>
    /// The first instance becomes ConfigInst and survives scene loads; any later copy destroys its
    /// whole GameObject.
    /// </summary>
    private void Awake()
    {
        if(_configInst == null)
        {
            _configInst = this;
            DontDestroyOnLoad(gameObject);
        }
        else if(_configInst != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns the colour of the first entry whose mask contains the layer's bit, so layer 7 tests
    /// bit 128. With no match it logs an error and returns white.
    /// </summary>
    public Color GetColorByLayer(int layerIndex)
    {
        foreach (MapLayerColor layerColor in mapLayerColors)
        {
            if ((layerColor.layer & (1 << layerIndex)) != 0)
                return layerColor.color;
        }

        Debug.LogError("没找到对应的图层颜色，请检查prefab的Layer配置");
        return Color.white;
    }

    /// <summary>
    /// Layers 6, 7 and 8 pass through, anything below 6 becomes 6 and anything else becomes 8, so
    /// Light minus one stays Light.
    /// </summary>
    public int GetLayer(int newLayerIndex)
    {
        if (newLayerIndex == LAYER_INDEX_DARK || newLayerIndex == LAYER_INDEX_MIDDLE || newLayerIndex == LAYER_INDEX_LIGHT)
            return newLayerIndex;

        if (newLayerIndex < LAYER_INDEX_LIGHT)
            return LAYER_INDEX_LIGHT;

        return LAYER_INDEX_DARK;
    }

    private bool m_isGameOver = false;
    /// <summary>
    /// Only the first call shows the result.
    /// </summary>
    public void GameEnd(GameObject loserObj)
    {
        if (m_isGameOver)
        {
            return;
        }
        m_isGameOver = true;

        UIManager.Instance.ShowResult(loserObj.name);
    }
}
