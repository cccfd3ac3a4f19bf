namespace CalnoNia.Metrics.CoreTypes
{
    /// <summary>
    /// One eVar of an event, as the conversion manager formats it.
    /// </summary>
    internal sealed class eVarElement
    {
    }
}
