using System.Collections;

/// <summary>
/// A series of convenience extensions methods for working with data obtained through decoders.
/// </summary>
public static class JsonDataExtensions
{
  /// <summary>
  /// Convenience method for getting a Hashtable from ANOTHER Hashtable. This will throw exceptions
  /// if anything regarding getting the value is out of place.
  /// </summary>
  /// <param name="hashTable">The Hashtable to get the value from</param>
  /// <param name="key">The key to use for retrieving the data</param>
  public static Hashtable GetValueAsHashtable(this Hashtable hashTable, object key, bool throwExceptionsOnKeyNotFound = true)
  {
    // A key stored with a null value counts as missing, because the Hashtable indexer returns null
    // for both cases. With throwing disabled, null is returned.
    if ( (hashTable[key] == null) && throwExceptionsOnKeyNotFound ) {
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("The key '{0}' does not exist in the collection.", key));
    }

    // A value that is not a Hashtable throws InvalidCastException, even when
    // throwExceptionsOnKeyNotFound is false.
    return (Hashtable)hashTable[key];
  }

  /// <summary>
  /// Convenience method for getting a Hashtable from an ARRAYLIST. This will throw exceptions
  /// if anything regarding getting the value is out of place.
  /// </summary>
  /// <param name="arrayList">The ArrayList to get the value from</param>
  /// <param name="index">The index to use for retrieving the data</param>
  public static Hashtable GetValueAsHashtable(this ArrayList arrayList, int index)
  {
    // An index out of range throws ArgumentOutOfRangeException. A null element returns null.
    return (Hashtable)arrayList[index];
  }

  /// <summary>
  /// Convenience method for getting an ArrayList from a Hashtable. This will throw exceptions
  /// if anything regarding getting the value is out of place.
  /// </summary>
  /// <param name="hashTable">The HashTable to get the value from</param>
  /// <param name="key">The key to use for retrieving the data</param>
  public static ArrayList GetValueAsArrayList(this Hashtable hashTable, object key, bool throwExceptionsOnKeyNotFound = true)
  {
    // As above, a null value and a missing key both throw here.
    if ( (hashTable[key] == null) && throwExceptionsOnKeyNotFound ) {
      throw new System.Collections.Generic.KeyNotFoundException(string.Format("The key '{0}' does not exist in the collection.", key));
    }

    return (ArrayList)hashTable[key];
  }
}
