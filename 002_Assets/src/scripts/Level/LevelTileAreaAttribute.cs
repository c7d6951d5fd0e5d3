/*
 * Links LevelTileArea enum members to the ItemType that unlocks them through an attribute, so an
 * area's purchase state can be read from PurchaseManager. Also defines serializable per-area data:
 * a music track name, compound tiles and render settings.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class LevelTileAreaAttribute : Attribute {

    private readonly ItemType LevelTileAreaItemType;

    public LevelTileAreaAttribute(ItemType levelTileAreaItemType) {
        this.LevelTileAreaItemType = levelTileAreaItemType;
    }

    public bool GetIsPurchased() {
        return PurchaseManager.instance.GetIsPurchased(LevelTileAreaItemType);
    }
}


public static class LevelTileAreaExtensions {
    public static bool GetIsPurchased(this LevelTileArea val) {
        // Finds the enum field named by the value and reads its attribute; an area without the
        // attribute counts as not purchased.
        LevelTileAreaAttribute[] attributes = (LevelTileAreaAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(LevelTileAreaAttribute), false);
        return attributes.Length > 0 ? attributes[0].GetIsPurchased() : false;
    }
}

[Serializable]
public class LevelAreaCompoundLevelTiles {
    public LevelTileArea _levelTileArea;
    public string _levelTileAreaMusicTrackName;
    public CompoundLevelTile[] _compoundLevelTiles = new CompoundLevelTile[0];
    public LevelAreaRenderSettings _renderSettings = new LevelAreaRenderSettings();

    /// <summary>
    /// Applies the reset, or the increment below, to every compound tile in this area.
    /// </summary>
    public void ResetCompoundLevelTileProbabilityFactors() {
        foreach(var compoundLevelTile in _compoundLevelTiles) {
            compoundLevelTile.ResetProbabilityFactor();
        }
    }

    public void IncrementCompoundLevelTileProbabilityFactors(float increment){
        foreach (var compoundLevelTile in _compoundLevelTiles) {
            compoundLevelTile.IncrementProbabilityFactor(increment);
        }
    }
}

[Serializable]
public class LevelAreaRenderSettings {
    public Material _skybox;
    public Color _fogColor;
    public GameObject _lights;
    public Color _ambientLight;
    public Color _skyLightColor;
    public float _skyLightIntensity;
}
