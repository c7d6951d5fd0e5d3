/*
 * Input diagnostic drawn with OnGUI. One button label shows the horizontal and vertical axes, one
 * appears for each KeyCode currently held, and one shows each named button with its pressed state.
 */
using System;
using UnityEngine;

public class JoystiqMenuTest : MonoBehaviour
{
    public string[] _buttonNames = new string[] { "Fire1", "Jump", "Start", "B", "Y" };

    public void OnGUI()
    {
        var axis = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        MakeButton(axis.ToString());

        // Every KeyCode value is checked on each GUI event, so the list grows and shrinks with the
        // keys held.
        foreach (var keycode in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKey((KeyCode)keycode))
            {
                MakeButton(string.Format("Key Down: {0}", keycode));
            }
        }

        foreach (var buttonName in _buttonNames)
        {
            MakeButton(string.Format("{0}: {1}", buttonName, Input.GetButton(buttonName)));
        }
    }

    private bool MakeButton(string label)
    {
        return GUILayout.Button(string.Format("\n{0}\n", label));
    }
}
