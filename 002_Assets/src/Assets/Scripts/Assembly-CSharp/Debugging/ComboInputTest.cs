/*
 * Menu page that displays combo input as it is entered. Awake subscribes to ComboInput's
 * sequence-changed and combo-entered events, and Initialize enables the TapInput singleton. Each
 * sequence change appends a colored label for its last button, an empty sequence clears the
 * display, and each entered combo adds the item's name to the history label.
 */
using System;
using System.Collections.Generic;
using ZensaLor;

public class ComboInputTest : MenuPage
{
    private const string BUTTON_A = "[00FF00]A[-]";
    private const string BUTTON_B = "[0000FF]X[-]";
    private const string CORRECT_COMBO = "[FFFF00]{0}[-]";

	public float _maxTapInterval = 0.5f;
    public float _comboHistoryMaxTime = 5.0f;
	public bool _allowComboFusion = true;
	public UILabel _inputDisplay;
	public UILabel _comboHistory;

	private string _recordedTapSequence;
	private Stopwatch _inputStopwatch;
    private Dictionary<ItemType, string> _comboSequenceDictionary;

    protected override void Awake()
    {
        base.Awake();
		ComboInput.OnComboEntered += new Action<ItemType>(ComboInput_OnComboEntered);
		ComboInput.OnComboSequenceChanged += new Action<string>(ComboInput_OnComboSequenceChanged);
    }

	protected override void Initialize()
	{
		base.Initialize();
		SingletonMonoBehaviour<TapInput>.instance.enabled = true;
	}

	/// <summary>
	/// Only the last character is mapped: A gives the green A label, B gives the blue X label, and
	/// anything else adds nothing. For example, "AAB" appends BUTTON_B.
	/// </summary>
	private string GetNextDisplayButtonFromSequence(string comboSequence)
	{
		if (comboSequence.Length > 0)
		{
			string last = comboSequence.Substring(comboSequence.Length - 1);
			
			switch(last)
			{
			case "A":
				return BUTTON_A;
			case "B":
				return BUTTON_B;
			}
		}
		
		return string.Empty;
	}
	
	private void ComboInput_OnComboSequenceChanged (string comboSequence)
	{
		// An empty sequence clears the display; otherwise only the newest button is appended to
		// the text already shown.
		if (comboSequence == string.Empty)
		{
			_inputDisplay.text = string.Empty;
			
		}
		else
		{
			_inputDisplay.text += GetNextDisplayButtonFromSequence(comboSequence);
		}
	}

	private void ComboInput_OnComboEntered (ItemType skill)
	{
		// If nothing was returned then the combo string was reset and we should clear the input display
		if (skill == 0)
		{
			_inputDisplay.text = string.Empty;
			
			return;
		}
		
		// Update our combo sequence history
		_comboHistory.text += "\n" + skill.GetName();
	}

	private bool ComboInput_CanExecuteCombo(ItemType skill)
	{
		return true;
	}
}
