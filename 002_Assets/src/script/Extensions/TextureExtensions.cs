using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

// Extensions used for textures
public static class TextureExtensions
{
	/// <summary>
	/// Returns a duplicate clone copy a texture
	/// </summary>
	/// <remarks>
	/// source: http://answers.unity3d.com/questions/24882/texture2d-duplicate.html
	/// </remarks>
	/// <param name="source">The texture to duplicate</param>
	/// <returns>The duplicated ( copied )version of the texture</returns>
	public static Texture2D Duplicate(this Texture2D source)
	{
		if( source == null )
		{
			return null;
		}

		// The copy is a separate texture with no mipmaps. GetPixels requires the source to be
		// readable.
		var texture = new Texture2D(source.width, source.height, source.format, false);
		var pixels = source.GetPixels(0, 0, source.width, source.height);
		texture.SetPixels(0, 0, source.width, source.height, pixels);
		// Uploads the copied pixels without generating mipmaps.
		texture.Apply(false);
		
		return texture;
	}

	/// <summary>
	/// Writes a texture to disk as a .PNG image
	/// </summary>
	/// <remarks>
	/// http://docs.unity3d.com/ScriptReference/ImageConversion.EncodeToPNG.html
	/// </remarks>
	/// <param name="source">The texture to write to disk</param>
	/// <param name="path">The full path the file is saved to, including its extension</param>
	/// <returns>Returns false if an error occures writing to path ( use StreamWriter for better error handling )</returns>
	public static bool WritePNGToDisk( this Texture2D source, string path )
	{
		if( source == null )
		{
			return false;
		}

		// Encoding runs outside the try, so encoding errors propagate. Only file write failures
		// return false.
		byte[] bytes = source.EncodeToPNG();
		try
		{
			// Any existing file at path is overwritten.
			File.WriteAllBytes( path, bytes );
		}
		catch( Exception e )
		{
			Debug.LogError( string.Format( "Failed to write texture to disk: {0}", e ) );
			return false;
		}
		return true;
	}

	/// <summary>
	/// Writes a texture to disk as a .JPG image
	/// </summary>
	/// <remarks>
	/// https://docs.unity3d.com/ScriptReference/ImageConversion.EncodeToJPG.html
	///
	/// Unity says that JPG compression can both take a long time and be buggy so use sparingly
	/// </remarks>
	/// <param name="source">The texture to write to disk</param>
	/// <param name="path">The full path the file is saved to, including its extension</param>
	/// <returns>Returns false if an error occures writing to path ( use StreamWriter for better error handling )</returns>
	public static bool WriteJPGToDisk( this Texture2D source, string path, int? quality = null )
	{
		if( source == null )
		{
			return false;
		}

		// With no quality given, the engine's default JPG quality is used.
		byte[] bytes = quality.HasValue ? source.EncodeToJPG( quality.Value ) : source.EncodeToJPG();
		try
		{
			File.WriteAllBytes( path, bytes );
		}
		catch( Exception e )
		{
			Debug.LogError( string.Format( "Failed to write texture to disk: {0}", e ) );
			return false;
		}
		return true;
	}
}
