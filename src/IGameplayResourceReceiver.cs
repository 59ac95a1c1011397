/// <summary>
/// Implemented by world objects that take in gameplay resources (water, sunlight, moonlight, snow, cold).
/// </summary>
public interface IGameplayResourceReceiver
{
    /// <summary>
    /// Called when this object receives an amount of a resource.
    /// </summary>
    /// <param name="type">Kind of resource received.</param>
    /// <param name="amount">Amount received.</param>
    void ReceiveResource(GameplayResourceType type, int amount);
}
