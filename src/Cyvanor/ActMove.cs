/*
 * A fix act named "move" that adds a destination anchor. It hides ActFix's Parse and CLASS_NAME
 * with its own.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActMove : ActFix
    {
        protected const string CLASS_NAME = "move";
        protected const string DESTINATION_KEY = "destination";
        public AnchorType Destination { get; set; }

        public ActMove() : base()
        {
            this.Destination = AnchorType.CENTER;
        }

        public static new ActMove Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            ActMove act = new ActMove();
            // Origin and far are still required, and the destination is read only once they are
            // found.
            if (!act.Retrieve(d)) { return null; }
            act.Destination = Unit.EnumParse<AnchorType>(d, DESTINATION_KEY);
            return act;
        }
        public override string ToTitle()
        {
            return "[move]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = base.ToHash();
            // The base hash carries "fix" as its act name, so the name is replaced here.
            hash[ACT_KEY] = CLASS_NAME;
            hash[DESTINATION_KEY] = this.Destination.ToString();
            return hash;
        }
    }
}
