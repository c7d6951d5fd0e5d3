/// <summary>
/// Game mode picker; choosing a constrained mode shows a locked message and leaves
/// MatchSetup.GameMode unchanged.
/// </summary>
public class MenuPageSetupGameMode : MenuPageSetupAbstractTilePanel
{
	override protected ItemType SelectedItem
	{
		get { return MatchSetup.GameMode; }
		set 
		{
			if (ItemTypeConstraints.GetIsConstrained(value))
			{
				MessageBox.Show(ItemTypeConstraints.GetConstraintMessage(value), "MENU_MAIN_GAME_MODE_MESSAGE_LOCKED", MessageBoxButtonStyle.Ok);
			}
			else
			{
				MatchSetup.GameMode = value;
			}
		}
	}
}
