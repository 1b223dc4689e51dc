/*
 * An act named "particles" describing a particle kind with volume, speed, size and a depth, parsed
 * from and written to a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActParticles : Act
    {
        private const string CLASS_NAME = "particles";
        private const string TYPE_KEY = "type";
        private const string VOLUME_KEY = "volume";
        private const string SPEED_KEY = "speed";
        private const string SIZE_KEY = "size";
        private const string FAR_KEY = "far";

        public ParticleType Type { get; set; }
        public float Volume { get; set; }
        public float Speed { get; set; }
        public float Size { get; set; }
        public TinyFarType Far { get; set; }

        public ActParticles()
        {
            // Only Type gets a constructor default. The float values start at 0 and Far at its
            // enum's zero value.
            this.Type = ParticleType.NONE;
        }

        public static ActParticles Parse(Dictionary<string, object> d)
        {
            // Returns null when ACT_KEY is missing or its text is not "particles".
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            // Every property is set from Unit here, so the constructor default is replaced on each
            // parse.
            ActParticles act = new ActParticles
            {
                Type = Unit.EnumParse<ParticleType>(d, TYPE_KEY),
                Volume = Unit.FloatParse(d, VOLUME_KEY),
                Speed = Unit.FloatParse(d, SPEED_KEY),
                Size = Unit.FloatParse(d, SIZE_KEY),
                Far = Unit.EnumParse<TinyFarType>(d, FAR_KEY),
            };
            return act;
        }
        public override string ToTitle()
        {
            return "[particles]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = new Dictionary<string, object>();
            hash.Add(ACT_KEY, CLASS_NAME);
            hash.Add(TYPE_KEY, Type.ToString());
            // Unlike the fix acts, the float values are written as strings via ToString, which
            // formats them with the current culture.
            hash.Add(VOLUME_KEY, Volume.ToString());
            hash.Add(SPEED_KEY, Speed.ToString());
            hash.Add(SIZE_KEY, Size.ToString());
            hash.Add(FAR_KEY, Far.ToString());
            return hash;
        }
    }
}
