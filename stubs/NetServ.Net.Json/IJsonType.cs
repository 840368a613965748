// Stand-in for NetServ.Net.Json's IJsonType: a JSON value (object, array, string, number, boolean
// or null) that knows its kind and writes itself.
namespace NetServ.Net.Json
{
    public interface IJsonType
    {
        JsonTypeCode JsonTypeCode { get; }

        void Write(JsonWriter writer);
    }
}
