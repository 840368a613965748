// Stand-in for NetServ.Net.Json's JsonNull: JSON null, one shared instance (the parser hands out
// JsonNull.Null, so reference comparisons with it hold).
namespace NetServ.Net.Json
{
    public sealed class JsonNull : IJsonType
    {
        public static readonly JsonNull Null = new JsonNull();

        private JsonNull()
        {
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Null; }
        }

        public void Write(JsonWriter writer)
        {
            writer.WriteRaw("null");
        }

        public override string ToString()
        {
            return "null";
        }
    }
}
