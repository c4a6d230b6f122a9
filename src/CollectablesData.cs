/// <summary>
/// Names the two resources a collectable building can produce.
/// </summary>
public static class CollectablesData
{
    public enum ResourceType { Metal, Oxygen }
}
