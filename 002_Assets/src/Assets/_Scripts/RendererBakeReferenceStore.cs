using UnityEngine;

// Applies baked lightmap references (by renderer index under this object) to the renderers of a level tile or obstacle.
public class RendererBakeReferenceStore : MonoBehaviour
{
    public void UpdateRenderers(SerializableRendererBakeReferenceDictionay rendererBakeReferences, int lightmapIndexOffset)
    {
        if (rendererBakeReferences == null) { return; }
        var renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            RendererBakeReference bakeReference;
            if (rendererBakeReferences.TryGetValue(i, out bakeReference) && bakeReference != null)
            {
                renderers[i].lightmapIndex = bakeReference.LightmapIndex + lightmapIndexOffset;
                renderers[i].lightmapTilingOffset = bakeReference.LightmapTilingOffset;
            }
        }
    }
}
