// Stand-in for Prime31's Etcetera plug-in (Android): native dialogs stay open until the start answers them.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum EtceteraDialogKind { Alert, Prompt, Progress, EmailComposer, WebView }

public class EtceteraDialog
{
    public EtceteraDialogKind kind;
    public string title;
    public string message;
    public string text;
    public string[] buttons;

    public override string ToString()
    {
        return string.Format("{0} \"{1}\": {2} [{3}]", kind, title, message, string.Join(" | ", buttons));
    }
}

public static class EtceteraAndroidManager
{
    public static event Action<string> alertButtonClickedEvent;
    public static event Action<string> promptFinishedWithTextEvent;
    public static event Action promptCancelledEvent;

    internal static void RaiseAlertButtonClicked(string button) { if (alertButtonClickedEvent != null) alertButtonClickedEvent(button); }
    internal static void RaisePromptFinished(string text) { if (promptFinishedWithTextEvent != null) promptFinishedWithTextEvent(text); }
    internal static void RaisePromptCancelled() { if (promptCancelledEvent != null) promptCancelledEvent(); }
}

public static class EtceteraAndroid
{
    static List<EtceteraDialog> s_open = new List<EtceteraDialog>();

    public static EtceteraDialog OpenDialog { get { return s_open.Count > 0 ? s_open[s_open.Count - 1] : null; } }
    public static EtceteraDialog ProgressDialog { get; private set; }

    static void Open(EtceteraDialogKind kind, string title, string message, string text, params string[] buttons)
    {
        var dialog = new EtceteraDialog { kind = kind, title = title, message = message, text = text, buttons = buttons };
        s_open.Add(dialog);
        Debug.Log("Etcetera: " + dialog);
    }

    /// <summary>
    /// Nothing is drawn on screen. The native plug-in shows a dialog, but here the alert is only
    /// logged and stacked until Answer presses one of its buttons.
    /// </summary>
    public static void showAlert(string title, string message, string positiveButton)
    {
        Open(EtceteraDialogKind.Alert, title, message, null, positiveButton);
    }

    public static void showAlert(string title, string message, string positiveButton, string negativeButton)
    {
        Open(EtceteraDialogKind.Alert, title, message, null, positiveButton, negativeButton);
    }

    /// <summary>
    /// promptHint is dropped, whereas the native prompt shows it as the hint in its text field.
    /// </summary>
    public static void showAlertPrompt(string title, string message, string promptHint, string promptText, string positiveButton, string negativeButton)
    {
        Open(EtceteraDialogKind.Prompt, title, message, promptText, positiveButton, negativeButton);
    }

    /// <summary>
    /// isHTML is ignored and no mail app opens; the composer just waits on the stack like the other
    /// dialogs.
    /// </summary>
    public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
    {
        Open(EtceteraDialogKind.EmailComposer, subject, text, toAddress, "Send", "Cancel");
    }

    public static void showWebView(string url)
    {
        Open(EtceteraDialogKind.WebView, url, url, null, "Close");
    }

    public static void showProgressDialog(string title, string message)
    {
        ProgressDialog = new EtceteraDialog { kind = EtceteraDialogKind.Progress, title = title, message = message, buttons = new string[0] };
        Debug.Log("Etcetera: " + ProgressDialog);
    }

    public static void hideProgressDialog() { ProgressDialog = null; }

    // The start's answer: presses button N of the top open dialog (0 = positive/first, 1 = negative). A prompt's
    // button 0 finishes with text (its preset text when null), any other button cancels it. False if nothing fits.
    public static bool Answer(int buttonIndex, string text)
    {
        var dialog = OpenDialog;
        if (dialog == null || buttonIndex < 0 || buttonIndex >= dialog.buttons.Length) return false;
        s_open.Remove(dialog);
        Debug.Log("Etcetera: answered " + dialog.kind + " with " + dialog.buttons[buttonIndex]);
        if (dialog.kind == EtceteraDialogKind.Alert)
            EtceteraAndroidManager.RaiseAlertButtonClicked(dialog.buttons[buttonIndex]);
        else if (dialog.kind == EtceteraDialogKind.Prompt && buttonIndex == 0)
            EtceteraAndroidManager.RaisePromptFinished(text ?? dialog.text ?? string.Empty);
        else if (dialog.kind == EtceteraDialogKind.Prompt)
            EtceteraAndroidManager.RaisePromptCancelled();
        return true;
    }
}
