/*
 * Lists where photos load from; LocalDisk is its only member.
 */
namespace Flow.Schema.PhotoLoader
{
    public enum SourceType
    {
        LocalDisk
    }
}
