namespace Gallanix.BattleSystem
{
	/// <summary>
	/// Moves an enemy can be forced to play; NONE when no move is forced
	/// </summary>
	public enum SpecialEmoji
	{
		NONE,
		OH_WELL,
		RUN,
		ASTONISHMENT
	}
}
