/*
 * An act named "far" that holds a single TinyFarType value, parsed from and written back to a
 * string-keyed dictionary.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActFar : Act
    {
        private const string CLASS_NAME = "far";
        private const string FAR_KEY = "far";
        public TinyFarType Far { get; set; }

        public ActFar() { }

        public static ActFar Parse(Dictionary<string, object> d)
        {
            // Returns null when ACT_KEY is missing or its text is not "far".
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            ActFar act = new ActFar
            {
                Far = Unit.EnumParse<TinyFarType>(d, FAR_KEY),
            };
            return act;
        }

        public override string ToTitle()
        {
            return "[far]";
        }

        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = new Dictionary<string, object>();
            hash.Add(ACT_KEY, CLASS_NAME);
            // Far is always written, even when it still holds its default value.
            hash.Add(FAR_KEY, Far.ToString());
            return hash;
        }
    }
}
