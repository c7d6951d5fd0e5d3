/*
 * Inspector-driven test of hint displays. The show flags create a normal or modal hint from the
 * prefab at _parent and _localPosition, and _hide hides and destroys the last instance shown.
 */
using UnityEngine;

public class HintDisplayTest : MonoBehaviour
{
	public HintDisplay _hintDisplayPrefab;
	public Transform _parent;
	public Vector3 _localPosition;
	public string _message;
	public bool _animateIn;
	public bool _animateOut;
	public bool _show;
	public bool _showModal;
	public bool _trackScreenPoint;
	public bool _hide;

	private HintDisplay _hintDisplayInstance;

	private void Update()
	{
		if (_showModal)
		{
			_showModal = false;
			_hintDisplayInstance = _hintDisplayPrefab.ShowModal(_parent, _localPosition, _message, _animateIn);
		}

		if (_show)
		{
			_show = false;
			// If both show flags are set in one frame, the stored reference ends up pointing at
			// this normal hint instead of the modal one.
			_hintDisplayInstance = _hintDisplayPrefab.Show(_parent, _localPosition, _message, _animateIn);
		}

		// While set, this tracks the mouse every frame and turns it into a local point on the
		// parent with z flattened, so later shows appear under the cursor.
		if (_trackScreenPoint)
		{
			Vector3 point = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
			Vector3 localPointObject = _parent.InverseTransformPoint(point);
			localPointObject.z = 0f;
			_localPosition = localPointObject;
		}

		if (_hide)
		{
			_hide = false;

			if (_hintDisplayInstance != null)
			{
				_hintDisplayInstance.HideAndDestroy(_animateOut);
				_hintDisplayInstance = null;
			}
		}
	}
}
