/*
 * Aligns like the base component but turns itself off in play mode once the position settles. It
 * keeps the local positions from before the last two Align calls, and when both equal the newly
 * aligned position it disables itself, which also stops further dependant alignment.
 */
using UnityEngine;
using ZensaLor;

public class UIAlignAutoDisable : UIAlign
{
    private Vector3 _lastPosition1 = Vector3.zero;
    private Vector3 _lastPosition2 = Vector3.zero;

    public override void Align()
    {
        if(!enabled){
            return;
        }

        _lastPosition1 = _lastPosition2;
        _lastPosition2 = transform.localPosition;
        base.Align();

        if(Application.isEditor && !Application.isPlaying){
            return;
        }

        Vector3 currentPosition = transform.localPosition;
        if(_lastPosition1 == currentPosition && _lastPosition2 == currentPosition)
        {
            enabled = false;
        }
    }
}
