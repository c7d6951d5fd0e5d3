/*
 * Scrolls the material's main texture by adding _offsetSpeed times frame time to the offset each
 * frame.
 */
using UnityEngine;

public class MaterialOffseter : MonoBehaviour
{
    public Vector2 _offsetSpeed;

    private Vector2 _offset;

    void Update()
    {
        _offset += _offsetSpeed * Time.deltaTime;

        renderer.material.SetTextureOffset("_MainTex", _offset);
    }
}
