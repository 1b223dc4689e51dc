/*
 * An act named "jump" holding a switch kind, a target sheet number and a target label, parsed from
 * and written back to a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActJump : Act
    {
        private const string CLASS_NAME = "jump";
        private const string SWITCH_KEY = "switch";
        private const string SHEET_KEY = "to_sheet";
        private const string LABEL_KEY = "to_label";
        public SwitchType Switch { get; set; }
        public int ToSheet { get; set; }
        public string ToLabel { get; set; }

        public ActJump() { }

        public static ActJump Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            ActJump act = new ActJump
            {
                Switch = Unit.EnumParse<SwitchType>(d, SWITCH_KEY),
                ToSheet = Unit.IntParse(d, SHEET_KEY),
                ToLabel = Unit.StringParse(d, LABEL_KEY),
            };
            return act;
        }
        public override string ToTitle()
        {
            return "[jump]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = new Dictionary<string, object>();
            hash.Add(ACT_KEY, CLASS_NAME);
            hash.Add(SWITCH_KEY, Switch.ToString());
            // ToSheet goes in as an int, and ToLabel goes in as it is, which may be null.
            hash.Add(SHEET_KEY, ToSheet);
            hash.Add(LABEL_KEY, ToLabel);
            return hash;
        }

        /// <summary>
        /// Overlays another jump onto this one. The sheet number is taken only when above 0 and the
        /// label only when not null, and Switch is never taken over. Example: this {3, "a"} merged
        /// with {0, "b"} becomes {3, "b"}.
        /// </summary>
        public void Merge(ActJump jump)
        {
            if (jump.ToSheet > 0)
            {
                this.ToSheet = jump.ToSheet;
            }
            if (jump.ToLabel != null)
            {
                this.ToLabel = jump.ToLabel;
            }
        }
    }
}
