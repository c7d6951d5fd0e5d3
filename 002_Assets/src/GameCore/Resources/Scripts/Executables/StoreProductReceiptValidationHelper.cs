using UnityEngine;

public static class StoreProductReceiptValidationHelper
{
    public const string KEY_VALIDATION_RESULT = "result";
    public const string KEY_REQUEST_DATA = "jsonData";
    public const string KEY_REQUEST_RECEIPT_DATA = "receiptData";

    /// <summary>
    /// Gets the result of purchase validation from a plain string jsonString.
    /// </summary>
    /// <remarks>Will assume any value returned that cannot be parsed to the parameter value as StoreProductReceiptValidationResult.Error.</remarks>
    /// <returns>The receipt validation result from server response.</returns>
    /// <param name="jsonString">Json string.</param>
    public static StoreProductReceiptValidationResult GetReceiptValidationResultFromServerResponse(this string jsonString)
    {
        // Stays Error for null or unparsable JSON, a missing result key, or a value that names no
        // enum member.
        StoreProductReceiptValidationResult result = StoreProductReceiptValidationResult.Error;

        var hashtable = MiniJsonExtensions.hashtableFromJson(jsonString);
        if (hashtable != null && hashtable.ContainsKey(KEY_VALIDATION_RESULT))
        {
            string validationResultString = hashtable[KEY_VALIDATION_RESULT].ToString();
            if (EnumUtil.IsDefinedCaseInsensitive(typeof(StoreProductReceiptValidationResult), validationResultString))
            {
                // Parsing ignores case, so differently cased strings give the same member.
                result = (StoreProductReceiptValidationResult)System.Enum.Parse(typeof(StoreProductReceiptValidationResult), validationResultString, true);
            }
        }
        
        return result;
    }
}
