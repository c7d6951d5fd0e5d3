/*
 * Loosely checks an email: longer than three characters and containing '@'.
 */
using UnityEngine;

public class TextUtils
{
    public static bool IsValidEmail(string email)
    {
        return email.Length > 3 && email.Contains("@");
    }
}
