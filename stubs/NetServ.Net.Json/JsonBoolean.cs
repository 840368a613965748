// Stand-in for NetServ.Net.Json's JsonBoolean: JSON true or false. Converts from bool and compares
// by value (so that `(JsonBoolean)x != true` compares the value).
namespace NetServ.Net.Json
{
    public class JsonBoolean : IJsonType
    {
        public JsonBoolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Boolean; }
        }

        public void Write(JsonWriter writer)
        {
            writer.WriteRaw(ToString());
        }

        public override string ToString()
        {
            return Value ? "true" : "false";
        }

        public static implicit operator JsonBoolean(bool value)
        {
            return new JsonBoolean(value);
        }

        public static bool operator ==(JsonBoolean a, JsonBoolean b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Value == b.Value;
        }

        public static bool operator !=(JsonBoolean a, JsonBoolean b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var other = obj as JsonBoolean;
            return !ReferenceEquals(other, null) && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
