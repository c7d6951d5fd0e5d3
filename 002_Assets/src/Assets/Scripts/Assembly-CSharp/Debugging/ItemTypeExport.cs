/*
 * Edit-mode tool where ticking _import rebuilds a new ItemTypeDataStore from the chosen text
 * asset. Ticking _export calls an empty Export and has no effect.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ItemTypeExport : MonoBehaviour
{
	public bool _export;
	public bool _import;
	public TextAsset _importTextAsset;
	
	private void Update()
	{
		if (_export)
		{
			_export = false;
			Export();
		}

		if (_import)
		{
			_import = false;
			Import();
		}
	}

	private void Export()
	{
	}

	public void Import()
	{
		var itemTypeDataStore = new ItemTypeDataStore();
		itemTypeDataStore.Rebuild(_importTextAsset);
	}
}
