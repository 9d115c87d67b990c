/*
 * Lists the possible life span results, with NotInserted and Cancel alongside Bad, Warning, Normal
 * and Unknown.
 */
namespace Sony.SDScanUtility
{
    public enum LifeSpanStatus
    {
        Bad,
        Warning,
        Normal,
        Unknown,
        NotInserted,
        Cancel,
    }
}
