/*
 * A fix act named "shake" that adds a direction, built on ActFix's Retrieve and ToHash.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActShake : ActFix
    {
        protected const string CLASS_NAME = "shake";
        protected const string DIRECTION_KEY = "direction";
        public DirectionType Direction { get; set; }

        public ActShake() : base() { }

        /// <summary>
        /// Accepts only the "shake" act name.
        /// </summary>
        public static new ActShake Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            ActShake act = new ActShake();
            // A missing origin or far makes this return null, and the direction is read only after
            // those succeed.
            if (!act.Retrieve(d)) { return null; }
            act.Direction = Unit.EnumParse<DirectionType>(d, DIRECTION_KEY);
            return act;
        }
        public override string ToTitle()
        {
            return "[shake]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = base.ToHash();
            // Replaces the "fix" name that the base hash writes.
            hash[ACT_KEY] = CLASS_NAME;
            hash[DIRECTION_KEY] = this.Direction.ToString();
            return hash;
        }
    }
}
