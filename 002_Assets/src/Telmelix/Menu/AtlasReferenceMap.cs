/*
 * Picks HD or SD art once from the physical screen, then for each configured pair loads the
 * texture and font atlases from Resources and makes the reference atlases' replacement point at
 * them, so widgets bound to a reference draw with the loaded atlas. A pair can later be unloaded
 * by name, which points the references back at the empty placeholder atlases and releases
 * textures, and then reloaded. Each pair keeps a loaded flag, so an unload on an unloaded pair or
 * a reload on a loaded pair does nothing. The static IsHD flag is set in Awake before any pair is
 * initialized, and both atlas-name getters read it, so loading and reloading pick the same
 * variant.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AtlasReferenceMap : SingletonMonoBehaviour<AtlasReferenceMap>
{
	[Serializable]
	public class AtlasPair
	{
		public string _name;

		public UIFont _fontAtlasReference;

		public string _fontAtlasNameSD;

		public string _fontAtlasNameHD;

		public UIAtlas _textureAtlasReference;

		public string _textureAtlasNameSD;

		public string _textureAtlasNameHD;

		private UIFont _fontAtlas;

		private UIAtlas _textureAtlas;

		private AtlasReferenceMap _parent;

		private bool _isAtlasLoaded;

		public void InitializeAtlas(AtlasReferenceMap parent)
		{
			this._parent = parent;
			// A reference atlas is expected to point at the empty placeholder before loading. Any
			// other replacement only produces a warning and is overwritten further down.
			if (this._textureAtlasReference != null && this._textureAtlasReference.replacement != null && this._textureAtlasReference.replacement != this._parent._emptyTextureAtlas)
			{
				Log.Warning(this, "Texture reference atlas {0} has a non-empty replacement atlas {1}, it should be set to {2}", new object[]
				{
					this._textureAtlasReference.name,
					this._textureAtlasReference.replacement.name,
					this._parent._emptyTextureAtlas.name
				});
			}
			if (this._fontAtlasReference != null && this._fontAtlasReference.replacement != null && this._fontAtlasReference.replacement != this._parent._emptyFontAtlas)
			{
				Log.Warning(this, "Font reference atlas {0} has a non-empty replacement atlas {1}, it should be set to {2}", new object[]
				{
					this._fontAtlasReference.name,
					this._fontAtlasReference.replacement.name,
					this._parent._emptyFontAtlas.name
				});
			}
			if (this._textureAtlasReference != null)
			{
				string textureAtlasName = this.GetTextureAtlasName();
				Log.Debug(this, "Loading texture atlas {0}", new object[]
				{
					this.GetTextureAtlasName()
				});
				// The path is the SD or HD name chosen by IsHD. A failed load is logged but does
				// not stop the font atlas from loading.
				this._textureAtlas = (Resources.Load(textureAtlasName, typeof(UIAtlas)) as UIAtlas);
				if (this._textureAtlas == null)
				{
					Log.Error(this, "Unable to texture atlas {0}", new object[]
					{
						textureAtlasName
					});
				}
				this._textureAtlasReference.replacement = this._textureAtlas;
			}
			if (this._fontAtlasReference != null)
			{
				string fontAtlasName = this.GetFontAtlasName();
				Log.Debug(this, "Loading font atlas {0}", new object[]
				{
					fontAtlasName
				});
				this._fontAtlas = (Resources.Load(fontAtlasName, typeof(UIFont)) as UIFont);
				if (this._fontAtlas == null)
				{
					Log.Error(this, "Unable to load font atlas {0}", new object[]
					{
						fontAtlasName
					});
				}
				this._fontAtlasReference.replacement = this._fontAtlas;
			}
			// The flag is set even when a load failed, so a later UnloadTexture call will act on
			// this pair.
			this._isAtlasLoaded = true;
		}

		public void UnloadTexture()
		{
			if (!this._isAtlasLoaded)
			{
				return;
			}
			Log.Debug(this, "Unloading atlas {0} - {1}", new object[]
			{
				this._name,
				this.GetTextureAtlasName()
			});
			if (this._textureAtlasReference != null)
			{
				// The reference is moved off the loaded atlas before its texture is released.
				this._textureAtlasReference.replacement = this._parent._emptyTextureAtlas;
				this._textureAtlas.UnloadTexture();
			}
			if (this._fontAtlasReference != null)
			{
				this._fontAtlasReference.replacement = this._parent._emptyFontAtlas;
				// A font paired with a texture atlas shares that atlas's texture (see
				// ReloadTexture). It only drops its material's texture here instead of unloading
				// it a second time.
				if (this._textureAtlasReference == null)
				{
					this._fontAtlas.UnloadTexture();
				}
				else
				{
					this._fontAtlas.material.mainTexture = null;
				}
			}
			this._isAtlasLoaded = false;
		}

		public void ReloadTexture()
		{
			if (this._isAtlasLoaded)
			{
				return;
			}
			Log.Debug(this, "Reloading atlas {0} - {1}", new object[]
			{
				this._name,
				this.GetTextureAtlasName()
			});
			if (this._textureAtlasReference != null)
			{
				// The current IsHD name is used for the reload, matching the name used by
				// InitializeAtlas.
				this._textureAtlas.ReloadTexture(this.GetTextureAtlasName());
				this._textureAtlasReference.replacement = this._textureAtlas;
			}
			if (this._fontAtlasReference != null)
			{
				if (this._textureAtlasReference == null)
				{
					this._fontAtlas.ReloadTexture(this.GetFontAtlasName());
					this._fontAtlasReference.replacement = this._fontAtlas;
				}
				else
				{
					// The font material takes the texture that was just reloaded into the texture
					// atlas, rather than reloading its own.
					this._fontAtlas.material.mainTexture = this._textureAtlas.spriteMaterial.mainTexture;
					this._fontAtlasReference.replacement = this._fontAtlas;
				}
			}
			this._isAtlasLoaded = true;
		}

		private string GetTextureAtlasName()
		{
			return (!AtlasReferenceMap.IsHD) ? this._textureAtlasNameSD : this._textureAtlasNameHD;
		}

		private string GetFontAtlasName()
		{
			return (!AtlasReferenceMap.IsHD) ? this._fontAtlasNameSD : this._fontAtlasNameHD;
		}
	}

	/// <summary>
	/// Static and set once in Awake, so every pair and every instance see the same SD/HD choice.
	/// </summary>
	public static bool IsHD
	{
		get;
		private set;
	}

	public UIAtlas _emptyTextureAtlas;

	public UIFont _emptyFontAtlas;

	public AtlasReferenceMap.AtlasPair[] _atlasPairs;

	public bool _debugForceHD;

	public bool _debugForceSD;

	public bool _debugInitializeNow;

	public bool _debugUnloadAtlases;

	public bool _debugAutoCleanup;

	protected override void Awake()
	{
		base.Awake();
		// HD needs both a diagonal of at least 5 inches and at least 250 DPI. For example, 5.5 in
		// at 400 DPI is HD, while 4.7 in at 326 DPI or 7 in at 200 DPI is SD.
		AtlasReferenceMap.IsHD = (DisplayMetrics.GetDiagonalScreenSizeInInches(DisplayMetrics.DisplayMetricsType.Hard) >= 5f && DisplayMetrics.GetScreenDPI(DisplayMetrics.DisplayMetricsType.Hard) >= 250f);
		AtlasReferenceMap.AtlasPair[] atlasPairs = this._atlasPairs;
		// Every configured pair is loaded here, so _atlasPairs must be assigned before Awake runs.
		for (int i = 0; i < atlasPairs.Length; i++)
		{
			AtlasReferenceMap.AtlasPair atlasPair = atlasPairs[i];
			atlasPair.InitializeAtlas(this);
		}
	}

	public void UnloadAtlasTexture(string atlasName)
	{
		AtlasReferenceMap.AtlasPair[] atlasPairs = this._atlasPairs;
		for (int i = 0; i < atlasPairs.Length; i++)
		{
			AtlasReferenceMap.AtlasPair atlasPair = atlasPairs[i];
			// Names are compared exactly, including case. Only the first matching pair is
			// affected, and an unknown name does nothing.
			if (atlasPair._name == atlasName)
			{
				atlasPair.UnloadTexture();
				break;
			}
		}
	}

	public void ReloadAtlasTexture(string atlasName)
	{
		AtlasReferenceMap.AtlasPair[] atlasPairs = this._atlasPairs;
		for (int i = 0; i < atlasPairs.Length; i++)
		{
			AtlasReferenceMap.AtlasPair atlasPair = atlasPairs[i];
			// Same exact first-match lookup as UnloadAtlasTexture.
			if (atlasPair._name == atlasName)
			{
				atlasPair.ReloadTexture();
				break;
			}
		}
	}
}
