/*
 * Shows a credit image in a scrollable menu, either as an atlas sprite or as a texture loaded from
 * Resources. Initialize stores the sprite name and size limit so that OnEnable can rebuild the
 * texture later. OnDisable schedules the loaded texture to be released after a delay, and OnEnable
 * stops pending coroutines and reloads the texture if it was released. Height follows whichever of
 * the two widgets is in use.
 */
using UnityEngine;
using ZensaLor;

public class ScrollableMenuCreditImage : MonoBehaviour, IScrollableMenuElement {

	public	UISprite	_image;
	public	UITexture 	_texture;
	
	private	string		_spriteName;
	/// <summary>
	/// A null value means the image is not clamped and keeps its full size.
	/// </summary>
	private	Vector2?	_maxDimensions;
	
	
	
	public void Initialize(string spriteName, Vector2? maxDimensions) {
		
		_spriteName = spriteName;
		_maxDimensions = maxDimensions;

		// If the atlas has the sprite, only the sprite widget is used. Otherwise only the texture
		// widget is used, so exactly one of the two stays enabled.
		if (_image.atlas.GetSprite(spriteName) != null) {		
			
			_texture.enabled = false;
			_image.ChangeSprite(spriteName, maxDimensions);
			
		} else {
			
			// The folder depends on AtlasReferenceMap.IsHD: "Textures/x2/name" in HD and
			// "Textures/x1/name" otherwise.
			Texture texture = (Texture)Resources.Load(string.Format(
				"Textures/{0}/{1}",
				AtlasReferenceMap.IsHD ? "x2" : "x1",
				spriteName
			), typeof(Texture));
			
			_image.enabled = false;
			_texture.mainTexture = texture;
			// The texture's scale is set to its pixel size, for example (300, 200) for a 300×200
			// image, and is then clamped if a limit was given.
			_texture.transform.localScale = new Vector2(texture.width, texture.height);
			
			if (maxDimensions.HasValue) {
				_texture.transform.localScale = new Vector2(texture.width, texture.height).ClampMaxRelative(maxDimensions.Value);
			}
			
			Vector3 scale = _texture.transform.localScale;
			// Moves the texture down by half its height, for example to y = -100 for a height of
			// 200.
			float yOffset = -scale.y / 2f;
			_texture.transform.SetLocalPosition(float.PositiveInfinity, yOffset);
			
		}
		
	}
	
	
	
	private void OnEnable() {
	
		CoroutineManager.StopAllCoroutines(this);

		// Reloads only on the texture path, and only when a name was set and the delayed unload in
		// OnDisable has already cleared mainTexture.
		if (_texture.enabled && !string.IsNullOrEmpty(_spriteName) && _texture.mainTexture == null) {
			Initialize(_spriteName, _maxDimensions);
		}
		
	}
	
	
	
	private void OnDisable() {
		
		// Sprite images are left alone, and only loaded textures are scheduled for release.
		if (!_texture.enabled) {
			return;
		}
		
		CoroutineManager.StopAllCoroutines(this);
		// Clears mainTexture before unloading the asset, so that OnEnable's null check triggers a
		// reload next time.
		ActionUtils.CallDelayed(this, 20f, () => {

			Texture texture = _texture.mainTexture;
			_texture.mainTexture = null;

			if (texture != null) {
				Resources.UnloadAsset(texture);
			}
						
		});
		
	}
	
	
	
	public void Refresh() {
		
		
		
	}

	
	
	#region Properties
	
	public float Height {
		get {
			// Uses the y scale of the enabled widget, which is the sprite's in atlas mode and the
			// texture's in the clamped or unclamped texture mode.
			return _image.enabled ? _image.transform.localScale.y : _texture.transform.localScale.y;
		}
	}
	
	Transform IScrollableMenuElement.transform {
		get {
			return transform;
		}
	}
	
	GameObject IScrollableMenuElement.gameObject {
		get {
			return gameObject;
		}
	}
	
	string IScrollableMenuElement.name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}
	
	#endregion		
	
}
