/*
 * Plain data holders for an error, a granted reward and a purchase; each ToString joins its fields
 * into one labelled line for logging.
 */
using UnityEngine;

namespace PlayHaven
{
	public class Error
	{
		public int code;
		public string description = string.Empty;

		public override string ToString()
		{
			return "code: " + code + ", description: " + description;
		}
	}

	public class Reward
	{
		public string receipt;
		public string name;
		public int quantity;

		public override string ToString()
		{
			return "name: " + name + ", quantity: " + quantity + ", receipt: " + receipt;
		}
	}

	public class Purchase
	{
		/// <summary>
		/// The two strings start null, and ToString then shows them as empty text.
		/// </summary>
		public string productIdentifier=null;
		public int quantity;
		public string receipt=null;

		public override string ToString()
		{
			return "productIdentifier: " + productIdentifier + ", quantity: " + quantity + ", receipt: " + receipt;
		}
	}
}
