using System;
using System.Runtime.InteropServices;

public static class StringExtensions
{

    /// <summary>
    /// Formats the value using the given arguments.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="args">The arguments.</param>
    /// <returns></returns>
    public static string FormatInstance(this string value, params object[] args)
    {
        // string.Format throws FormatException if the placeholders do not match args.
        return string.Format(value, args);
    }

    /// <summary>
    /// Splits a comma separated string into an array.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="delimeter">The delimeter.</param>
    /// <returns></returns>
    public static string[] SplitByComma(this string value, char delimeter = ',')
    {
        // Empty entries are dropped, so "a,,b" yields two items.
        return value.Split(new char[] { delimeter }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Returns the number total of times the search string exists in the string.
    /// http://stackoverflow.com/questions/541954/how-would-you-count-occurrences-of-a-string-substring-within-a-string-c
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="needle">The needle.</param>
    /// <param name="stringComparison">The string comparison.</param>
    /// <returns></returns>
    public static int CountOccurances( this string value, string needle, [Optional, DefaultParameterValue(StringComparison.InvariantCulture)] StringComparison stringComparison )
    {
        // A null or empty value or needle counts as zero occurrences.
        if( String.IsNullOrEmpty( value ) || String.IsNullOrEmpty( needle ) )
        {
            return 0;
        }

        int index = -1;
        int count = 0;

        // Each search restarts one character after the previous match start, so overlapping
        // matches count: "aa" occurs twice in "aaa".
        while( ( index = value.IndexOf( needle, index + 1, stringComparison ) ) > -1 )
        {
            count++;
        }

        return count;
    }

    public static string ToStringOrNullString( this string value )
    {
        // An empty string also becomes "null".
        return String.IsNullOrEmpty( value ) ? "null" : value;
    }
}
