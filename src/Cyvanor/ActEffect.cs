/*
 * Describes an "effect" act carrying one optional image, sound, device and text effect, read from
 * and written to a string-keyed dictionary. AudioPlayer reads its Sound value to choose between
 * fading in and fading out.
 */
using System.Collections.Generic;

namespace Cyvanor
{
    public class ActEffect : Act
    {
        private const string CLASS_NAME = "effect";
        private const string IMAGE_KEY = "image";
        private const string SOUND_KEY = "sound";
        private const string DEVICE_KEY = "device";
        private const string TEXT_KEY = "text";
        public ImageEffectType Image { get; set; }
        public SoundEffectType Sound { get; set; }
        public DeviceEffectType Device { get; set; }
        public TextEffectType Text { get; set; }
        
        public ActEffect()
        {
            this.Image  = ImageEffectType.NONE;
            this.Sound  = SoundEffectType.NONE;
            this.Device = DeviceEffectType.NONE;
            this.Text   = TextEffectType.NONE;
        }

        public static ActEffect Parse(Dictionary<string, object> d)
        {
            // Returns null when the ACT_KEY entry is missing or its text is not "effect".
            if (!d.ContainsKey(ACT_KEY)) { return null; }
            if (d[ACT_KEY].ToString() != CLASS_NAME) { return null; }

            // All four properties are set from Unit.EnumParse here, replacing the NONE values the
            // constructor sets.
            ActEffect act = new ActEffect
            {
                Image = Unit.EnumParse<ImageEffectType>(d, IMAGE_KEY),
                Sound = Unit.EnumParse<SoundEffectType>(d, SOUND_KEY),
                Device = Unit.EnumParse<DeviceEffectType>(d, DEVICE_KEY),
                Text = Unit.EnumParse<TextEffectType>(d, TEXT_KEY),
            };
            return act;
        }
        public override string ToTitle()
        {
            return "[effect]";
        }
        public override Dictionary<string, object> ToHash()
        {
            Dictionary<string, object> hash = new Dictionary<string, object>();
            hash.Add(ACT_KEY, CLASS_NAME);

            // Channels left at NONE are omitted. A hash of an effect with only a fade-out
            // therefore holds just the act entry and a sound entry.
            if (this.Image != ImageEffectType.NONE)
            {
                hash[IMAGE_KEY] = this.Image.ToString();
            }
            if (this.Sound != SoundEffectType.NONE)
            {
                hash[SOUND_KEY] = this.Sound.ToString();
            }
            if (this.Device != DeviceEffectType.NONE)
            {
                hash[DEVICE_KEY] = this.Device.ToString();
            }
            if (this.Text != TextEffectType.NONE)
            {
                hash[TEXT_KEY] = this.Text.ToString();
            }
            return hash;
        }
    }
}
