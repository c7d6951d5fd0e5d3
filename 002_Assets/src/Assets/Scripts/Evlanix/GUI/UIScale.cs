/*
 * Scales the transform to a stored original scale multiplied by a factor, keeping z at 1, and
 * remembers the factor for CurrentScale. The original is serialized but hidden and is never
 * assigned in this class. For example, original (2, 3, 1) with factor 1.5 gives (3, 4.5, 1).
 */
using UnityEngine;
using ZensaLor;

[ExecuteInEditMode, AddComponentMenu("NGUI/UI/Scale")]
public class UIScale : MonoBehaviour {
    
    public float _scaleFactor = 1f;

    [SerializeField, HideInInspector]
    private Vector3 _scaleOriginal = Vector3.zero;
	
	public void UpdateScale(float scaleFactor){
        _scaleFactor = scaleFactor;
        
        Vector3 currentScale = transform.localScale;
        Vector3 newScale = GetCalculatedScale(scaleFactor);

        if(newScale != currentScale){
            transform.localScale = newScale;
        }
    }

    private Vector3 GetCalculatedScale(float scaleFactor){
        Vector3 atlasScale = _scaleOriginal * scaleFactor;
        
        //Sometimes the z scale is invalid (tiny values) and we don't want that
        atlasScale.z = 1f;
        
        return atlasScale;
    }

    public float CurrentScale{
        get{
            return _scaleFactor;
        }
    }
}
