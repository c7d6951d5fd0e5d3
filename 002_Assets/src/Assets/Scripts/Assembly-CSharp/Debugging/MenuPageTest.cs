/*
 * Awake applies _timeScale and deactivates the target page. If _show starts set, Start shows the
 * page after _showDelay; otherwise the flags show or hide it on the next Update.
 */
using ZensaLor;
using UnityEngine;

public class MenuPageTest : MonoBehaviour
{
    public MenuPage _target;
    public float _showDelay = 1f;
    public float _timeScale = 1f;
	public bool _show;
	public bool _hide;

    private void Awake()
    {
        Time.timeScale = _timeScale;
        _target.gameObject.SetActive(false);
    }
    
    private void Start()
    {
        if (_show)
        {
            _show = false;
            // The delay is measured in real time, so _timeScale does not stretch it.
            ActionUtils.CallDelayed(this, _showDelay, TimeType.RealTime, _target.Show);
        }
    }
    
    private void Update()
    {
        if (_hide)
        {
            _hide = false;
            _target.Hide();
        }

        if (_show)
        {
            _show = false;
            _target.Show();
        }
    }
}
