// Array helpers (the game's own ArrayUtils was not in the repo; written from its caller).
public static class ArrayUtils
{
	public static void SwapElements<T>(ref T[] array, int indexA, int indexB)
	{
		T element = array[indexA];
		array[indexA] = array[indexB];
		array[indexB] = element;
	}
}
