/*
 * Two-valued enum whose members are pinned explicitly to 0 and 1.
 */
namespace Evritra.Udc.TelemetrySdk
{
    public enum SourceType
    {
        Source = 0,
        Copy = 1
    }
}
