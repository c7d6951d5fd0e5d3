/// <summary>
/// Deals with Deserialization/Serialization of Json
/// </summary>
using System.Collections;
using System.Collections.Generic;

public static class MiniJsonExtensions
{
	/// <summary>
	/// Converts the Hashtable to a string in the Json (javascript) format
	/// </summary>
	/// <returns>
	/// Valid Json
	/// </returns>
	public static string toJson(this Hashtable obj)
	{
		 return MiniJSON.jsonEncode(obj);
	}
	
	/// <summary>
	/// Converts a Dictionary to a string in the Json (javascript) format
	/// </summary>
	/// <returns>
	/// Valid Json
	/// </returns>
	public static string toJson(this Dictionary<string, string> obj)
	{
		return MiniJSON.jsonEncode(obj);
	}

	/// <summary>
	/// Converts an ArrayList to a string in the Json (javascript) format
	/// </summary>
	/// <returns>
	/// Valid Json
	/// </returns>
	public static string toJson(this ArrayList obj)
	{
		return MiniJSON.jsonEncode(obj);
	}

	/// <summary>
	/// Parses a Json formatted string into an ArrayList
	/// </summary>
	/// <returns>
	/// An ArrayList
	/// </returns>
	public static ArrayList arrayListFromJson(this string json)
	{
		// Returns null when the decoded root is not a JSON array, for example an object or a
		// single value.
		return MiniJSON.jsonDecode(json) as ArrayList;
	}
	
	/// <summary>
	/// Parses a Json formatted string into a Hashtable
	/// </summary>
	/// <returns>
	/// A Hashtable (a dictionary)
	/// </returns>
	public static Hashtable hashtableFromJson(this string json)
	{
		// Returns null when the decoded root is not a JSON object, for example an array or a
		// single value.
		return MiniJSON.jsonDecode(json) as Hashtable;
	}
}
