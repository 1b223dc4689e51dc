/*
 * A fix act named "swap" that adds a second name and two frame numbers to the shared fix fields.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActSwap : ActFix
    {
        private const string CLASS_NAME = "swap";
        private const string SUB_NAME_KEY = "sub_name_key";
        private const string MAIN_KEY = "main_frame_key";
        private const string SUB_KEY = "sub_frame_key";

        public string SubName { get; set; }
        public int MainFrame { get; set; }
        public int SubFrame { get; set; }

        public ActSwap() : base() { }

        public static new ActSwap Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            var act = new ActSwap();
            // The result of Retrieve is not checked. A dictionary without origin or far still
            // yields a swap act, keeping the constructor's BASE_C and CENTER and zero scales.
            act.Retrieve(d);
            act.SubName = Unit.StringParse(d, SUB_NAME_KEY);
            act.MainFrame = Unit.IntParse(d, MAIN_KEY);
            act.SubFrame = Unit.IntParse(d, SUB_KEY);

            return act;
        }
        public override string ToTitle()
        {
            return "[swap]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = base.ToHash();
            // The sub name and the two frames are written under keys ending in "_key", the same
            // keys that Parse reads.
            hash[ACT_KEY] = CLASS_NAME;
            hash[SUB_NAME_KEY] = this.SubName;
            hash[MAIN_KEY] = this.MainFrame;
            hash[SUB_KEY] = this.SubFrame;
            return hash;
        }
    }
}
