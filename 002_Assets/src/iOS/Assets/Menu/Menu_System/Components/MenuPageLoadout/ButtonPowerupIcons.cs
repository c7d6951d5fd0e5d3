/*
 * Places powerup icons on a button, using a layout chosen by how many icons are shown. SetIcons
 * picks the configuration whose index equals the icon count, and Apply hides every sprite and then
 * shows and positions the first ones.
 */
using UnityEngine;

public class ButtonPowerupIcons : MonoBehaviour {

	public	IconType			_defaultIcon = IconType.PowerUp;
	
	public	int					_defaultDepth;
	
	public	UISprite[]			_icons;
	
	public	IconPlacementConfiguration[]	_iconPlacementConfigurations;
	

		
	public void SetIcons(IconType[] iconTypes) {
				
		// An empty list uses configuration 0 and shows the single _defaultIcon.
		if (iconTypes.Length == 0) {
			_iconPlacementConfigurations[iconTypes.Length].Apply(_icons, new IconType[] { _defaultIcon }, _defaultDepth);
			return;
		}
		
		// For example, two icon types select _iconPlacementConfigurations[2] and use its first two
		// positions.
		_iconPlacementConfigurations[iconTypes.Length].Apply(_icons, iconTypes, _defaultDepth);
		
	}
	
	
	
	public Color Color {
		set {
			// Tints every sprite in _icons, including hidden ones.
			_icons.ForEach(i => i.color = value);
		}
	}
		
		
	
	[System.Serializable]
	public class IconPlacementConfiguration {

		public	Vector2		_iconMaxScale;

		/// <summary>
		/// x and y give each icon's local position, and z is a depth offset rather than a
		/// coordinate.
		/// </summary>
		public	Vector3[]	_iconPositions;


		
		public void Apply(UISprite[] icons, IconType[] iconTypes, int depth) {
			
			for (int i = 0; i < icons.Length; i++) {
				icons[i].gameObject.SetActive(false);
			}
						
			for (int i = 0; i < iconTypes.Length; i++) {
			
				UISprite icon = icons[i];
				Vector3 position = _iconPositions[i];
				
				icon.gameObject.SetActive(true);
				// The cast to Vector2 drops z, so the icon sits at local z = 0.
				icon.transform.localPosition = (Vector2)position;
				// For example, a depth of 10 with z = 2 gives a sprite depth of 12.
				icon.depth = depth + (int)position.z;
				icon.ChangeSprite(iconTypes[i], _iconMaxScale);
						
			}
				
		}
		
	}
	
}
