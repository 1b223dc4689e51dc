// Stand-in for Unity's image-effect scripts (camera post effects): only their settings and `enabled`; nothing is rendered.
using UnityEngine;

public class TwirlEffect : MonoBehaviour
{
    public float angle = 50f;
}

public class NoiseEffect : MonoBehaviour { }

public class SepiaToneEffect : MonoBehaviour { }

public class GrayscaleEffect : MonoBehaviour { }
