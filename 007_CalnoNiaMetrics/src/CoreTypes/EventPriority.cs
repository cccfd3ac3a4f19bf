namespace CalnoNia.Metrics.CoreTypes
{
    /// <summary>
    /// Priority of a logged event; a High event also sends what the offline cache holds.
    /// </summary>
    public enum EventPriority
    {
        Normal,
        High
    }
}
