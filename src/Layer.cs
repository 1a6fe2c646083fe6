/// <summary>
/// Holds named integer constants for layer numbers: default, mobs, flying, obstacles and GUI.
/// </summary>
class Layer
{
	public const int DEFAULT   = 0;
	public const int MOBS      = 8;
	public const int FLYING    = 9;
	public const int OBSTACLES = 10;
	public const int GUI       = 11;
}
