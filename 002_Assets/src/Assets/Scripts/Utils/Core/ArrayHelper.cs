// Array helpers (the game's own ArrayHelper was not in the repo; written from its caller).
public static class ArrayHelper
{
	public static void DeleteArrayElement<T>(ref T[] array, int index)
	{
		var result = new T[array.Length - 1];
		System.Array.Copy(array, 0, result, 0, index);
		System.Array.Copy(array, index + 1, result, index, array.Length - index - 1);
		array = result;
	}
}
