// Stand-in for NetServ.Net.Json's JsonNumber: a JSON number (a double). Converts from int,
// explicitly to int, and compares by value.
using System.Globalization;

namespace NetServ.Net.Json
{
    public class JsonNumber : IJsonType
    {
        public JsonNumber(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Number; }
        }

        public void Write(JsonWriter writer)
        {
            writer.WriteRaw(ToString());
        }

        /// <summary>The number as JSON writes it (whole numbers without a decimal point).</summary>
        public override string ToString()
        {
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static implicit operator JsonNumber(int value)
        {
            return new JsonNumber(value);
        }

        public static explicit operator int(JsonNumber value)
        {
            return (int)value.Value;
        }

        public static bool operator ==(JsonNumber a, JsonNumber b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Value == b.Value;
        }

        public static bool operator !=(JsonNumber a, JsonNumber b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var other = obj as JsonNumber;
            return !ReferenceEquals(other, null) && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
