/*
 * Binds a match tile's selection to the stored match weapon.
 */
using UnityEngine;

public class TileWeapon : TileItem {

	#region Item Accessors
	
	protected override ItemType SelectedItem {
		get {
			return MatchSetup.MatchWeapon;
		}
	}
	
	#endregion

}
