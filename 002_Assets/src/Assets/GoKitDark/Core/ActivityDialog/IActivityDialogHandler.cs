/// <summary>
/// Shows an activity dialog with a title and hides it again.
/// </summary>
public interface IActivityDialogHandler
{
    void Show(string title);
    void Hide();
}
