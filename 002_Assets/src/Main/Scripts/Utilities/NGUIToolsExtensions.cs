/*
 * Clones a widget's GameObject and places the copy under the same parent with the same local
 * position, rotation, scale and layer. The copy's depth comes from NGUITools.CalculateNextDepth.
 */
using UnityEngine;

public static class NGUIToolsExtensions
{
	public static T DuplicateWidget<T>(this T original) where T : UIWidget
	{
		var copy = ((GameObject)Object.Instantiate(original.gameObject)).GetComponent<T>();

		var nextDepth = NGUITools.CalculateNextDepth(original.gameObject);

		// If CalculateNextDepth returns 0, the copy keeps the original's depth.
		copy.depth = nextDepth == 0 ? original.depth : nextDepth;

		var t = copy.transform;
		var ot = original.transform;
		t.parent = ot.parent;
		t.localPosition = ot.localPosition;
		t.localRotation = ot.localRotation;
		t.localScale = ot.localScale;
		
		copy.gameObject.layer = original.gameObject.layer;

		return copy;
	}
}
