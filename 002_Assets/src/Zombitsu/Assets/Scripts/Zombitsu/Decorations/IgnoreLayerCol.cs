using UnityEngine;


/// <summary>
/// Attach this on an object to make it 'ignore' everything's collsion layers
/// </summary>
public class IgnoreLayerCol : MonoBehaviour
{

	public int layerToIgnore;

	public bool ignoreAllLayers = true;
	private int thisLayer;

	/// <summary>
	/// IgnoreLayerCollision changes a global layer pair, so it affects every object on those
	/// layers, not just this one. The layer is read once at Start.
	/// </summary>
	void Start()
	{
		thisLayer = gameObject.layer;

		if (!ignoreAllLayers)
		{	//ignore just the collision for this layer against the other layer.
			Physics.IgnoreLayerCollision(thisLayer, layerToIgnore, true);
		}
		else
		{
			//if ignore all layers, iterate through all the layers to make objects from this layer ignore objects on each layer
			for (int i = 0; i < 32; i++)
			{
				//ignore the collision with all the other layers except its own layer
				if (i != thisLayer)
				{	Physics.IgnoreLayerCollision(thisLayer, i, true);	}
			}
		}
	}
}
