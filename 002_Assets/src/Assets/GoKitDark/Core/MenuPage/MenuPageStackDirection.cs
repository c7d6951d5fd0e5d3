/// <summary>
/// Direction a menu page stack moves: Forward (0) or Backward (1).
/// </summary>
public enum MenuPageStackDirection
{
	Forward,
	Backward
}
