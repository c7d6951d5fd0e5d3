/*
 * Ticking _download fetches a response from a local test URL with WWW, logs its byte length,
 * zlib-decompresses the bytes to a string and logs the result.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class CompressionTest : MonoBehaviour
{
	public bool _download;
	
	private void Update()
	{
		if (_download)
		{
			_download = false;
			StartCoroutine(Download());
		}
	}
	
	private IEnumerator Download()
	{
		var www = new WWW("http://localhost/compressiontest/test.php");

		yield return www;
		
		Log.Debug(this, "www.bytes length is {0}", www.bytes.Length);
		
		string data = CompressionUtils.ZlibDecompressToString(www.bytes);

		Log.Debug(this, "Decompressed data: {0}", data);
	}
}
