/*
 * Queues modal alerts and shows them one at a time. Show localizes the title, message and button
 * labels, queues the box and tries to display it. A box goes to the configured display handler, or
 * to a native Android alert when no handler is set or the splash screen is still visible. The next
 * box appears only after HandleResult clears the displaying flag and runs the callback, so any
 * handler must end by calling HandleResult or the queue stays blocked.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ZensaLor;

public enum MessageBoxButtonStyle
{
	Ok,
	OkCancel,
	Yes,
	YesNo,
}

public class MessageBox
{
	private MessageBox()
	{
		// Placeholder, using a constructor we can customize instead.
	}
			
	/// <summary>
	/// Gives each box a distinct, increasing Id starting at 0.
	/// </summary>
	private static int _nextId = 0;
	
	public string Title { get; private set; }
	public string Message { get; private set; }
	public MessageBoxButtonStyle ButtonStyle { get; private set; }
	public string ButtonPositiveText { get; private set; }
	public string ButtonNegativeText { get; private set; }	
	
	/// <summary>
	/// True only for the two-button styles.
	/// </summary>
	public bool ShowNegativeButton
	{
		get
		{
			return ButtonStyle == MessageBoxButtonStyle.OkCancel ||
				   ButtonStyle == MessageBoxButtonStyle.YesNo;
		}		
	}
	
	public int Id { get; private set; }
	public object Context { get; private set; }
	public Action<bool> OnResultCallback;
	
	public static void Show(string message, string title = null, MessageBoxButtonStyle buttonStyle = MessageBoxButtonStyle.Ok, Action<bool> onResultCallback = null, string buttonPositiveText = null, string buttonNegativeText = null, object context = null)
	{
		if (_messageBoxQueue == null)
		{
			_messageBoxQueue = new Queue<MessageBox>();
		}
		
		MessageBox newMessageBox = new MessageBox();
		newMessageBox.Id = _nextId++;
		newMessageBox.Context = context;		
		// Title and message are localization keys; null or empty gives an empty string without a
		// lookup.
		newMessageBox.Title = string.IsNullOrEmpty(title) ? string.Empty : LocalizationManager.instance.Get(title);
		newMessageBox.Message = string.IsNullOrEmpty(message) ? string.Empty : LocalizationManager.instance.Get(message);
		newMessageBox.ButtonStyle = buttonStyle;
		newMessageBox.OnResultCallback = onResultCallback;
		
		// Missing labels default per style to BUTTON_ keys. Single-button styles keep a
		// caller-supplied negative label, which still yields a second native button.
		switch (buttonStyle)
		{
			case MessageBoxButtonStyle.Ok:
				buttonPositiveText = string.IsNullOrEmpty(buttonPositiveText) ? "BUTTON_OK" : buttonPositiveText;
				buttonNegativeText = string.IsNullOrEmpty(buttonNegativeText) ? string.Empty : buttonNegativeText;
				break;
			
			case MessageBoxButtonStyle.OkCancel:
				buttonPositiveText = string.IsNullOrEmpty(buttonPositiveText) ? "BUTTON_OK" : buttonPositiveText;
				buttonNegativeText = string.IsNullOrEmpty(buttonNegativeText) ? "BUTTON_CANCEL" : buttonNegativeText;
				break;			
			
			case MessageBoxButtonStyle.Yes:
				buttonPositiveText = string.IsNullOrEmpty(buttonPositiveText) ? "BUTTON_YES" : buttonPositiveText;
				buttonNegativeText = string.IsNullOrEmpty(buttonNegativeText) ? string.Empty : buttonNegativeText;		
				break;			
			
			case MessageBoxButtonStyle.YesNo:
				buttonPositiveText = string.IsNullOrEmpty(buttonPositiveText) ? "BUTTON_YES" : buttonPositiveText;
				buttonNegativeText = string.IsNullOrEmpty(buttonNegativeText) ? "BUTTON_NO" : buttonNegativeText;		
				break;
		}
		
		newMessageBox.ButtonPositiveText = LocalizationManager.instance.Get(buttonPositiveText);
		newMessageBox.ButtonNegativeText = string.IsNullOrEmpty(buttonNegativeText) ? string.Empty : LocalizationManager.instance.Get(buttonNegativeText);		
		
		// Queued first, so the box waits its turn if another is already showing.
		_messageBoxQueue.Enqueue(newMessageBox);
		
		ShowNextMessageBoxInQueue();
	}
	
	private static Queue<MessageBox> _messageBoxQueue;
	private static bool _isMessageBoxDisplaying;
	
	private static void ShowNextMessageBoxInQueue()
	{
		if (_messageBoxQueue.Count == 0 || _isMessageBoxDisplaying)
		{
			return;
		}
		
		MessageBox messageBoxToShow = _messageBoxQueue.Dequeue();
		// Set before displaying, so a Show reached from the display path only queues.
		_isMessageBoxDisplaying = true;
		
		// While the splash screen is up the native alert is used even when a handler exists.
		if (SylatroConfiguration.MessageBoxDisplayHandler == null || SplashScreenManager.IsSplashScreenVisible)
		{
			ActionUtils.TryCall(SylatroEvent.OnBeforeManualApplicationPause);
			messageBoxToShow.ShowEtceteraMessageBox();	
		}
		else
		{
			SylatroConfiguration.MessageBoxDisplayHandler(messageBoxToShow);
		}
	}
	
	/// <summary>
	/// Shows the box it is given, not this instance, through the native alert.
	/// </summary>
	public void ShowDefaultMessageBox(MessageBox messageBox)
	{
		Log.Error(this, "We are falling back to the default message box.");
		messageBox.ShowEtceteraMessageBox();
	}
	
	private void ShowEtceteraMessageBox()
	{
		// Subscribed per box and removed on the first click, so only the showing box reacts.
		EtceteraAndroidManager.alertButtonClickedEvent += Etcetera_AlertResult;
			
		if (!string.IsNullOrEmpty(ButtonNegativeText))
		{
			EtceteraAndroid.showAlert(Title, Message, ButtonPositiveText, ButtonNegativeText);
		}
		else
		{
			EtceteraAndroid.showAlert(Title, Message, ButtonPositiveText);
		}
	}
	
	private void Etcetera_AlertResult(string buttonClicked)
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= Etcetera_AlertResult;
		// The native event reports the clicked label, so the result is true when it equals the
		// positive label.
		HandleResult(buttonClicked == ButtonPositiveText);
	}
	
	public void HandleResult(bool result)
	{
		// Cleared before the callback, so a Show called from the callback displays its box at
		// once.
		_isMessageBoxDisplaying = false;
		
		ActionUtils.TryCall(OnResultCallback, result);

		ShowNextMessageBoxInQueue();
	}
	
	public override string ToString()
	{
		return string.Format("[MessageBox: Title={0}, Message={1}, ButtonStyle={2}, ButtonPositiveText={3}, ButtonNegativeText={4}, Id={5}]", Title, Message, ButtonStyle, ButtonPositiveText, ButtonNegativeText, Id);
	}
}
