/*
 * Lets keyboard keys or Input Manager buttons press and click the menu button. Update feeds them
 * through the same OnPress and OnClick path that NGUI uses.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Menu Page Button Ex")]
public class MenuPageButtonEx : MenuPageButton
{
	public KeyCode[] _extraButonKeys;
	/// <summary>
	/// The defaults are Input Manager button names.
	/// </summary>
	public string[] _extraButtonNames = new []{"Jump", "Fire1"};
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	private void Update()
	{
		// Keys take priority; named buttons are checked only when no key went down or up this
		// frame.
		if (!TryProcessExtraButtonKeys())
		{
			TryProcessExtraButtonNames();
		}
	}
	
	private bool TryProcessExtraButtonKeys()
	{
		if (_extraButonKeys.Length == 0)
		{
			return false;
		}
		
		// Down edges are checked before up edges. If one key goes down while another comes up,
		// only the press is handled this frame.
		foreach (var key in _extraButonKeys)
		{
			if (Input.GetKeyDown(key))
			{
				OnPress(true);
				return true;
			}
		}
		
		foreach (var key in _extraButonKeys)
		{
			if (Input.GetKeyUp(key))
			{
				// A release plays the full NGUI sequence: press up, then click.
				OnPress(false);
				OnClick();
				return true;
			}
		}
		
		return false;
	}
	
	private bool TryProcessExtraButtonNames()
	{
		if (_extraButtonNames.Length == 0)
		{
			return false;
		}

		foreach (var buttonName in _extraButtonNames)
		{
			if (Input.GetButtonDown(buttonName))
			{
				OnPress(true);
				return true;
			}
		}
		
		foreach (var buttonName in _extraButtonNames)
		{
			if (Input.GetButtonUp(buttonName))
			{
				OnPress(false);
				OnClick();
				return true;
			}
		}
		
		return false;
	}
}
