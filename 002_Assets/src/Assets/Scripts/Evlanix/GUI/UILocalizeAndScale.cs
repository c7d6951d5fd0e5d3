/*
 * Replaces a widget's label text or sprite name with localized text, and can rescale a label by a
 * localized scale factor. The original local position and scale are captured in Awake, and every
 * rescale is computed from them, so repeated localization never compounds. Localize runs from
 * Start, from later OnEnable calls, and from OnLocalize when the manager's language differs from
 * the one last applied.
 */
using UnityEngine;
using ZensaLor;

[RequireComponent(typeof(UIWidget)), AddComponentMenu("NGUI/UI/Localize And Scale (Evlanix)")]
public class UILocalizeAndScale : MonoBehaviour {

    public string _key;
    public bool _atlasPixelSizeAffectsPosition;

    /// <summary>
    /// Keeps the first OnEnable, which happens before Start, from localizing; Start handles that
    /// first pass instead.
    /// </summary>
    private bool _hasStarted = false;
    private Vector3 _localPositionOriginal;
    private Vector3 _localScaleOriginal;
    private SystemLanguage _currentLanguage = SystemLanguage.Unknown;

    protected UIWidget Widget{
        get;
        set;
    }

    private void Awake(){
        _localPositionOriginal = transform.localPosition;
        _localScaleOriginal = transform.localScale;
    }

    void OnLocalize ( Localization loc ){
            //when switching language in preferences
            if(_currentLanguage != LocalizationManager.instance.CurrentLanguage){
                Localize();
            }
    }

    void OnEnable ()
    {
        if(_hasStarted && LocalizationManager.instance != null) Localize();
    }

    void Start ()
    {
        _hasStarted = true;
        if(LocalizationManager.instance != null) Localize();
    }

    public virtual void Localize(string key){
        _key = key;
        Localize();
    }

    public virtual void Localize(){
        LocalizationManager lm = LocalizationManager.instance;

        Widget = GetComponent<UIWidget>();
        UILabel label = Widget as UILabel;
        UISprite sprite = Widget as UISprite;
        
        // Applies only before the first completed Localize: a label with an empty key uses its
        // current text as the key, so the authored text becomes the lookup key.
        if(_currentLanguage == SystemLanguage.Unknown){
            if(string.IsNullOrEmpty(_key)){
                if(label != null){
                    _key = label.text;
                }
            }
        }

        // When the key is empty, the GameObject's name serves as the lookup key.
        LocalizationManager.LocalizedText lt = string.IsNullOrEmpty(_key) ? lm.GetEx(Widget.name, true) : lm.GetEx(_key, true);
        
        if(label != null) {
            label.text = lt.text;
        }else if(sprite != null){
            sprite.spriteName = lt.text;
            
            sprite.MakePixelPerfect();
        }

        // The scale factor applies only to labels; sprites are sized by MakePixelPerfect instead.
        if(lt.scale != null && label != null){
            UpdateScale(label, (float)lt.scale);
        }

        _currentLanguage = lm.CurrentLanguage;
    }

    private void UpdateScale(UILabel label, float scaleFactor){

        float pixelSize = label.font.atlas != null ? label.font.atlas.pixelSize : 1f;
        float atlasPixelSize = label.font.size * pixelSize;
        // Uses the original scale unless its x or y is not positive. In that case it uses font
        // size times atlas pixel size, so size 24 with pixelSize 0.5 gives (12, 12, 1).
        Vector3 atlasPixelScale = _localScaleOriginal.x > 0f && _localScaleOriginal.y > 0f ? _localScaleOriginal : new Vector3(atlasPixelSize, atlasPixelSize, 1f);
        if(atlasPixelScale != _localScaleOriginal){
            Log.Warning(this, "The default scale of {0} is invalid, falling back to font atlas scale of {1}", label.name, atlasPixelScale.ToLongString());
        }
        Vector3 atlasScale = atlasPixelScale * scaleFactor;
        atlasScale.z = 1f;
        if(atlasScale != transform.localScale){ 
            transform.localScale = atlasScale;
        }
        
        if(_atlasPixelSizeAffectsPosition){
            
            // Position is scaled by atlas pixel size only, never by the localized scale factor.
            Vector3 scaledLocalPosition = _localPositionOriginal * pixelSize;
            if(scaledLocalPosition != transform.localPosition){ 
                transform.localPosition = scaledLocalPosition;
            }
        }
    }
}
