using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InputBox
{
	public Action<string> OnResultCallback;
	public string Title { get; private set; }
	public string Message { get; private set; }
	public string DefaultValue { get; private set; }
	public string ButtonPositiveText { get; private set; }
	public string ButtonNegativeText { get; private set; }
	public int Id { get; private set; }

	/// <summary>
	/// Boxes wait here so that only one is shown at a time. The first Show creates the queue.
	/// </summary>
	static Queue<InputBox> _inputBoxQueue;
	static bool _isInputBoxDisplaying = false;
	static int _nextId = 0;

	private InputBox()
	{
	}

	/// <summary>
	/// Shows an input box where the user can input text. It has the options of Ok or Cancel.
	/// </summary>
	/// <param name="message">The message for the input box</param>
	/// <param name="title">(Optional) The title for the input box</param>
	/// <param name="defaultValue">(Optional) The default value of the text area</param>
	/// <param name="onResultCallback">(Optional) The result callback. The parameter is the text entered, otherwise null if canceled.</param>
	/// <param name="buttonPositiveText">(Optional) The text for the positive button. Defaults to BUTTON_OK</param>
	/// <param name="buttonNegativeText">(Optional) The text for the negative button. Defaults to BUTTON_CANCEL</param>
	public static void Show(string message, string title = null, string defaultValue = null, Action<string> onResultCallback = null, string buttonPositiveText = "BUTTON_OK", string buttonNegativeText = "BUTTON_CANCEL")
	{
		if (_inputBoxQueue == null)
		{
			_inputBoxQueue = new Queue<InputBox>();
		}

		InputBox inputBox = new InputBox();
		// Ids count up across all boxes for the lifetime of the process.
		inputBox.Id = _nextId++;

		//Sanitizing
		inputBox.Title = string.IsNullOrEmpty(title)
			? string.Empty
			: (SingletonMonoBehaviour<LocalizationManager>.instance).Get(title);
		inputBox.Message = string.IsNullOrEmpty(message)
			? string.Empty
			: (SingletonMonoBehaviour<LocalizationManager>.instance).Get(message);
		inputBox.DefaultValue = string.IsNullOrEmpty(defaultValue)
			? string.Empty
			: (SingletonMonoBehaviour<LocalizationManager>.instance).Get(defaultValue);
		inputBox.OnResultCallback = onResultCallback;
		// Button texts are always looked up, so the default values are localization keys, not
		// display text.
		inputBox.ButtonPositiveText = (SingletonMonoBehaviour<LocalizationManager>.instance).Get(buttonPositiveText);
		inputBox.ButtonNegativeText = (SingletonMonoBehaviour<LocalizationManager>.instance).Get(buttonNegativeText);

		//Queue
		_inputBoxQueue.Enqueue(inputBox);
		
		ShowNextInputBoxInQueue();
	}

	static void ShowNextInputBoxInQueue()
	{
		// If a box is already up, this one stays queued until HandleResult runs for the box being
		// shown.
		if (_inputBoxQueue.Count == 0 || _isInputBoxDisplaying) { return; }

		InputBox inputBox = _inputBoxQueue.Dequeue();
		_isInputBoxDisplaying = true;

		if (SylatroConfiguration.InputBoxDisplayHandler == null)
		{
			ZensaLor.ActionUtils.TryCall(SylatroEvent.OnBeforeManualApplicationPause);

			inputBox.ShowEtceteraInputBox();		
		}
		else
		{
			// A custom handler must eventually call HandleResult on this box. Otherwise the flag
			// stays set and the queue stalls.
			SylatroConfiguration.InputBoxDisplayHandler(inputBox);
		}
		
	}

	void ShowEtceteraInputBox()
	{
		//Listen for Etcetera events
		EtceteraAndroidManager.promptCancelledEvent += Etcetera_PromptCancelled;
		EtceteraAndroidManager.promptFinishedWithTextEvent += Etcetera_PromptResult;

		EtceteraAndroid.showAlertPrompt(Title, Message, string.Empty, DefaultValue, ButtonPositiveText, ButtonNegativeText);
	}

	void Etcetera_PromptCancelled()
	{
		HandleResult(null);
	}

	void Etcetera_PromptResult(string value)
	{
		HandleResult(value);
	}

	public void HandleResult(string result)
	{
		//Unregister Events
		EtceteraAndroidManager.promptCancelledEvent -= Etcetera_PromptCancelled;
		EtceteraAndroidManager.promptFinishedWithTextEvent -= Etcetera_PromptResult;

		// The flag is cleared before the callback, so a Show made inside it can display at once.
		// The call below then finds a box already up or an empty queue.
		_isInputBoxDisplaying = false;
		if (string.IsNullOrEmpty(result))
		{
			// An empty entry is reported as null, the same as cancel.
			result = null;
		}

		ZensaLor.ActionUtils.TryCall(OnResultCallback, result);

		ShowNextInputBoxInQueue();
	}

	public override string ToString ()
	{
		return string.Format ("[InputBox: Title={0}, Message={1}, DefaultValue={2}, ButtonPositiveText={3}, ButtonNegativeText={4}, Id={5}]", Title, Message, DefaultValue, ButtonPositiveText, ButtonNegativeText, Id);
	}
}
