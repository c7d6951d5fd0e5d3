/*
 * Binds a match tile's selection to the stored game mode.
 */
using UnityEngine;

public class TileGameMode : TileItem {

	#region Item Accessors
	
	protected override ItemType SelectedItem {
		get {
			return MatchSetup.GameMode;
		}
	}
	
	#endregion

}
