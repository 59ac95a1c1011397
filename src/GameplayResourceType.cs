/// <summary>
/// Kind of particle resource that a resource producer emits and that a growth consumer or resource receiver needs.
/// </summary>
public enum GameplayResourceType
{
    Water = 0,
    Sunlight,
    Moonlight,
    Snow,
    Cold
}
