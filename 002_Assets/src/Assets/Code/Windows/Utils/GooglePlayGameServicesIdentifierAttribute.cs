using System;


/// <summary>
/// This attribute is used to assign Google Play Game Services/Drive identifier values to enum values.
/// The attribute is part of the C# reflection system.
/// </summary>
[AttributeUsage( AttributeTargets.Field )]
public class GooglePlayGameServicesIdentifierAttribute : Attribute
{
	/// <summary>
	/// Placed on enum members and read back by reflection, first attribute only. An absent
	/// attribute reads as empty.
	/// </summary>
	public GooglePlayGameServicesIdentifierAttribute( string identifier )
	{
		Identifier = identifier;
	}

	public string Identifier
	{
		get;
		private set;
	}
}
