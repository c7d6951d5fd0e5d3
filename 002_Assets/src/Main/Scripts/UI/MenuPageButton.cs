/*
 * Handles the OnPress and OnClick messages that NGUI sends. It plays the configured sounds and
 * calls the OnPressDown and OnPressUp hooks that subclasses override. If the owning MenuPage has
 * focus, it forwards a function name by SendMessage.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Menu Page Button")]
[ExecuteInEditMode]
public class MenuPageButton : MonoBehaviour
{
	public MenuPage _parentMenuPage;
	public string _onPressFunctionName;
	public string _onPressSoundName;
	public string _onClickFunctionName;
	public bool _callFunctionOnSelf;

	public string _onClickSoundName = "MenuClick1";

	public GameObject EventTarget
	{
		get;
		set;
	}

	protected virtual void Awake()
	{
		if (_parentMenuPage == null)
		{
			// When no page is assigned, the nearest MenuPage up the hierarchy is used.
			_parentMenuPage = TransformExtensions.GetComponentInParents<MenuPage>(transform);
		}
	}

	protected virtual void OnPressDown()
	{
	}

	protected virtual void OnPressUp()
	{
	}

	protected void OnPress(bool isDown)
	{
		Log.Debug(this, "OnPress(isDown: {0})", isDown);

		if (isDown)
		{
			// The press sound plays whether or not the page has focus.
			if (!string.IsNullOrEmpty(_onPressSoundName))
			{
				AudioController.Play(_onPressSoundName);
			}

			OnPressDown();
		}
		else
		{
			OnPressUp();
		}

		// The press function is sent only on the down edge and only while the page has focus.
		if (isDown && _parentMenuPage != null && _parentMenuPage.HasFocus && !string.IsNullOrEmpty(_onPressFunctionName))
		{
			CallFunction(_onPressFunctionName);
		}
	}

	protected void OnClick()
	{
		// The click sound plays only when a click function will actually be sent.
		if (_parentMenuPage != null && _parentMenuPage.HasFocus && !string.IsNullOrEmpty(_onClickFunctionName))
		{
			if (!string.IsNullOrEmpty(_onClickSoundName))
			{
				AudioController.Play(_onClickSoundName);
			}

			CallFunction(_onClickFunctionName);
		}
	}

	private void CallFunction(string functionName)
	{
		// If there is an event target set, use that instead of the parent.
		var target = EventTarget != null ? EventTarget : _callFunctionOnSelf ? gameObject : _parentMenuPage.gameObject;

		// If Context is set, it is passed as the message argument. DontRequireReceiver means a
		// missing method is silently ignored.
		if (Context == null)
		{
			target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			target.SendMessage(functionName, Context, SendMessageOptions.DontRequireReceiver);
		}
	}

	public object Context
	{
		get;
		set;
	}
}
