/// <summary>
/// Marks a behaviour that ScreenManager loads as a whole screen from its prefab (main menu, options,
/// badges, level grid, loading); the screen manager pushes, pops and swaps them by ScreenIDs.
/// </summary>
public interface IScreen
{
}
