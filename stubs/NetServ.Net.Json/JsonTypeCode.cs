// Stand-in for NetServ.Net.Json's JsonTypeCode: the kind of a JSON value.
namespace NetServ.Net.Json
{
    public enum JsonTypeCode
    {
        Null,
        String,
        Number,
        Boolean,
        Array,
        Object
    }
}
