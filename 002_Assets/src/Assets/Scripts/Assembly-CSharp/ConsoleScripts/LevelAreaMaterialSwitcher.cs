/*
 * Sets this object's renderer material from the level generator's current tile area each time the
 * component is enabled. OnEnable reads the area, using None when no generator instance exists.
 * GetMaterialForLevelTileArea looks that area up in the inspector-set pairs and falls back to
 * _defaultMaterial when no pair matches.
 */
using System;
using System.Linq;
using UnityEngine;

public class LevelAreaMaterialSwitcher : MonoBehaviour
{
    public Material _defaultMaterial;
    public LevelTileAreaMaterialPair[] _levelTileAreaMaterialPairs;

    private void OnEnable()
    {
        LevelTileArea currentLevelTileArea = (SingletonMonoBehaviour<LevelGenerator>.instance != null) ? SingletonMonoBehaviour<LevelGenerator>.instance.CurrentLevelTileArea : LevelTileArea.None;

        Material material = GetMaterialForLevelTileArea(currentLevelTileArea);

        // The material is assigned only when it differs, so an unchanged sharedMaterial is left
        // alone.
        if (renderer.sharedMaterial != material)
            renderer.sharedMaterial = material;
    }

    private Material GetMaterialForLevelTileArea(LevelTileArea levelTileArea)
    {
        // When several pairs share an area, the first one in the array wins.
        var levelTileAreaMaterialPair = _levelTileAreaMaterialPairs.Where(i => i._levelTileArea == levelTileArea).FirstOrDefault();

        return (levelTileAreaMaterialPair != null) ? levelTileAreaMaterialPair._material : _defaultMaterial;
    }

    [Serializable]
    public class LevelTileAreaMaterialPair
    {
        public LevelTileArea _levelTileArea;
        public Material _material;
    }
}
