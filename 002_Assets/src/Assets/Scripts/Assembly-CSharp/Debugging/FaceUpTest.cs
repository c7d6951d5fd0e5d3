/*
 * Declares empty Start and Update methods, so the component does nothing.
 */
using UnityEngine;

public class FaceUpTest : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
	}
}
