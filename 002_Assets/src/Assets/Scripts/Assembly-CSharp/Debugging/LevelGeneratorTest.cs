/*
 * Edit-mode report of level tiles. Ticking _countTiles walks the target generator's tile lists per
 * area and keeps non-warp tiles at or below _difficulty. It then logs each kept tile with its
 * difficulty and probability weight, plus a total count.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

[ExecuteInEditMode]
public class LevelGeneratorTest : MonoBehaviour
{
	public LevelGenerator _target;
	public ItemType _minimumSkill;
	public float _difficulty;
	public LevelTileArea[] _levelTileAreas;
	public bool _countTiles;
	
	private void Update()
	{
		if (_countTiles)
		{
			_countTiles = false;

			CountTiles();
		}
	}
	
	private void CountTiles()
	{
		// Build a string of all of the available tiles.
		var sb = new StringBuilder();
		int count = 0;

		foreach (var pair in _target._levelAreaCompoundLevelTiles)
		{
			// An empty area filter includes every area.
			if (_levelTileAreas.Length > 0 && !_levelTileAreas.Contains(pair._levelTileArea))
				continue;

			foreach (var levelTile in pair._compoundLevelTiles)
			{
				if (levelTile._warpZoneType != WarpZoneType.None)
					continue;

				// Tiles equal to the threshold are kept. For example, with _difficulty 0.5 a tile
				// at 0.5 counts but one at 0.51 does not.
				if (levelTile._difficulty > _difficulty)
					continue;

				count++;
				sb.AppendFormat("{0}: {1} == Difficulty {2:F2}, Probability {3:F2}\n", pair._levelTileArea, levelTile._name, levelTile._difficulty, levelTile._probabiltyWeight);
			}
		}

		sb.AppendFormat("\n\nFound {0} available tiles\n", count);

		Log.Debug(this, "Found {0} available tiles\n\n{1}", count, sb);
	}
}
