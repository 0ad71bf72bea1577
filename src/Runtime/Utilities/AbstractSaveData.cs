/// <summary>
/// Base for save data; SS defaults to the game's save system and can be overridden.
/// </summary>
public abstract class AbstractSaveData
{
	protected virtual ISaveSystem SS
	{
		get
		{
			return Game.I.saveSystemGame;
		}
	}
}
