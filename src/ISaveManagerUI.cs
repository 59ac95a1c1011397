/// <summary>
/// Implemented by UIs that list game saves; their save cards call back into them to load or delete a save.
/// </summary>
public interface ISaveManagerUI
{
    /// <summary>
    /// Loads the given save.
    /// </summary>
    /// <param name="save">Save data to load.</param>
    void Load(TangoWoorldSaveData save);

    /// <summary>
    /// Deletes the save shown by the given card.
    /// </summary>
    /// <param name="card">Save card whose save to delete.</param>
    void Delete(GameSaveCard card);
}
