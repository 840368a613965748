/*
 * A serializable pair of an int key and a string value, with an empty constructor for serializers.
 */
using System;

namespace Flow.Designer.Model.Project
{
    [Serializable]
    public class KeyPair
    {
        public int Key { get; set; }
        public string Value { get; set; }

        public KeyPair(int key, string value)
        {
            Key = key;
            Value = value;
        }
        public KeyPair() { }
    }
}
