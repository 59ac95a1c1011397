/// <summary>
/// Implemented by objects that want to know when a gameplay resource producer starts or stops producing.
/// </summary>
public interface IResourceProducerObserver
{
    /// <summary>
    /// Called when the observed producer's production is enabled or disabled.
    /// </summary>
    /// <param name="enabled">Whether or not production is now enabled.</param>
    void OnProductionEnabledChanged(bool enabled);
}
