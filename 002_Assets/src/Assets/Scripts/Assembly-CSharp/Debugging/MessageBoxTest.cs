/*
 * Ticking _show opens a message box with the inspector's title, message, button style, button
 * texts and icon, and the chosen result is logged through MessageBox_OnResultCallback.
 */
using UnityEngine;

public class MessageBoxTest : MonoBehaviour
{
	public bool _show;

	public string _title = "Title";
	public string _message = "Message";
	public MessageBoxButtonStyle _buttonStyle = MessageBoxButtonStyle.Ok;
	public string _buttonPositiveText;
	public string _buttonNegativeText;
	public IconType _iconType;
	
	private void Update()
	{
		if (!_show)
			return;
		
		_show = false;
		MessageBox.Show(_message, _title, _buttonStyle, MessageBox_OnResultCallback, _buttonPositiveText, _buttonNegativeText, _iconType);
	}

	private void MessageBox_OnResultCallback(bool result)
	{
		Log.Debug(this, "MessageBox_OnResultCallback(result: {0})", result);
	}
}
