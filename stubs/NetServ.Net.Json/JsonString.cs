// Stand-in for NetServ.Net.Json's JsonString: a JSON string. Converts from a .NET string, and
// compares by value (so that `(JsonString)x == "text"` compares the text).
namespace NetServ.Net.Json
{
    public class JsonString : IJsonType
    {
        public JsonString(string value)
        {
            Value = value ?? "";
        }

        public string Value { get; }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.String; }
        }

        public void Write(JsonWriter writer)
        {
            writer.WriteString(Value);
        }

        /// <summary>The text itself (not quoted).</summary>
        public override string ToString()
        {
            return Value;
        }

        public static implicit operator JsonString(string value)
        {
            return value == null ? null : new JsonString(value);
        }

        public static bool operator ==(JsonString a, JsonString b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Value == b.Value;
        }

        public static bool operator !=(JsonString a, JsonString b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var other = obj as JsonString;
            return !ReferenceEquals(other, null) && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
