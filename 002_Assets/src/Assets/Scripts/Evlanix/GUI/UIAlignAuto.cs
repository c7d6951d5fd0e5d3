/*
 * Runs the inherited alignment again each time this component is enabled.
 */
using UnityEngine;

public class UIAlignAuto : UIAlign
{
    private void OnEnable()
    {
        Align();
    }
}
