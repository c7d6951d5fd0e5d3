/// <summary>
/// Lightmap resolution choice: automatic, or forced to a size from 256 to 2048.
/// </summary>
public enum LightmapSize
{
	Automatic,
	Force_256,
	Force_512,
	Force_1024,
    Force_2048
};
