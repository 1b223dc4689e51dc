/*
 * An act named "fix" that places something at an anchor and depth, with optional width and height
 * scales. It is the base for the move, shake and swap acts. Those subclasses reuse the protected
 * Retrieve to read these shared fields, and they call base.ToHash and then overwrite the act name
 * with their own.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActFix : Act
    {
        protected const string CLASS_NAME = "fix";
        protected const string FAR_KEY = "far";
        protected const string ORIGIN_KEY = "origin";
        protected const string WIDTH_SCALE = "width_scale";
        protected const string HEIGHT_SCALE = "height_scale";
        
        public FarType Far { get; set; }
        public AnchorType Origin { get; set; }
        public float WidthScale { get; set; }
        public float HeightScale { get; set; }

        public ActFix()
        {
            this.Far = FarType.BASE_C;
            this.Origin = AnchorType.CENTER;
        }

        public static ActFix Parse(Dictionary<string, object> d)
        {
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            ActFix act = new ActFix();
            // A dictionary without both origin and far yields null rather than an act with
            // defaults.
            if (!act.Retrieve(d)) { return null; }
            return act;
        }
        protected bool Retrieve(Dictionary<string, object> d)
        {
            // Nothing is assigned when a key is missing, so the constructor's BASE_C and CENTER
            // stay in place.
            if (!d.ContainsKey(ORIGIN_KEY) || !d.ContainsKey(FAR_KEY)) { return false; }

            this.Origin = Unit.EnumParse<AnchorType>(d, ORIGIN_KEY);
            this.Far = Unit.EnumParse<FarType>(d, FAR_KEY);

            float scale = 0f;
            // Missing or unparsable scale values keep 0.
            if (d.ContainsKey(WIDTH_SCALE) && float.TryParse(d[WIDTH_SCALE].ToString(), out scale))
            {
                this.WidthScale = scale;
            }
            if (d.ContainsKey(HEIGHT_SCALE) && float.TryParse(d[HEIGHT_SCALE].ToString(), out scale))
            {
                this.HeightScale = scale;
            }

            return true;
        }
        public override string ToTitle()
        {
            return "[fix]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = new Dictionary<string, object>();
            hash.Add(ACT_KEY, CLASS_NAME);
            hash.Add(ORIGIN_KEY, this.Origin.ToString());
            hash.Add(FAR_KEY, this.Far.ToString());
            // The scales are stored as floats, not as strings like the enum values.
            hash.Add(WIDTH_SCALE, this.WidthScale);
            hash.Add(HEIGHT_SCALE, this.HeightScale);
            return hash;
        }

        /// <summary>
        /// Copies the four base fields into a new plain ActFix. A clone of a move, shake or swap
        /// act therefore drops their extra fields and their act name.
        /// </summary>
        public ActFix Clone()
        {
            ActFix clone = new ActFix
            {
                Origin = this.Origin,
                Far = this.Far,
                WidthScale = this.WidthScale,
                HeightScale = this.HeightScale,
            };
            return clone;
        }
    }
}
