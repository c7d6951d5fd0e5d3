/*
 * Maps ScoreType values to and from Google Play Game Services identifiers, using reflection to
 * read the GooglePlayGameServicesIdentifierAttribute on each enum field.
 */
using System;


public static class ScoreTypeExtensions
{

	public static string GetGoglePlayGameServicesIdenfitier( this ScoreType val )
	{
		// The value must be a named member: for an undefined numeric value, GetField returns null
		// and this line throws. A member without the attribute yields an empty string.
		GooglePlayGameServicesIdentifierAttribute[] attributes = (GooglePlayGameServicesIdentifierAttribute[])val.GetType().GetField( val.ToString() ).GetCustomAttributes( typeof( GooglePlayGameServicesIdentifierAttribute ), false );
		return attributes.Length > 0 ? attributes[ 0 ].Identifier : string.Empty;
	}

	/// <summary>
	/// Scans the members in declaration order and stops at the first match. It returns false when
	/// nothing matches and also when the match is ScoreType.None.
	/// </summary>
	public static bool TryGetScoreTypeByGooglePlayGameServicesId( string googlePlayGameServicesId, out ScoreType scoreType )
	{
		scoreType = ScoreType.None;
		foreach( ScoreType candidate in Enum.GetValues( typeof( ScoreType ) ) ) {
			if( candidate.GetGoglePlayGameServicesIdenfitier() == googlePlayGameServicesId ) {
				scoreType = candidate;
				break;
			}
		}
		return scoreType != ScoreType.None;
	}

}
