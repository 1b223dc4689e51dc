/*
 * Holds inspector-set fallback values on a single scene object and copies them into a GameConfig
 * where the config has none.
 */
using UnityEngine;
using Melvemex;

class Debuggable : MonoBehaviour
{
    public string DefaultUid = "1";
    public string DefaultDomain = string.Empty;
    public bool IsAsciiCodeOnly = false;
    public string FirstName = string.Empty;
    public string LastName = string.Empty;
    private static Debuggable _Instance;
    public static Debuggable Singleton()
    {
        if (_Instance == null)
        {
            _Instance = GameObject.FindObjectOfType(typeof(Debuggable)) as Debuggable;
        }
        // Returns null when no Debuggable exists in the scene, and a later call then searches
        // again.
        return _Instance;
    }
    void Start()
    {
 
    }
    public void Assign(GameConfig config)
    {
        VGuiLabel.AreOneByteCharacters = IsAsciiCodeOnly;
    }
    public void AssignForDebug(ref GameConfig config)
    {
        // Each field is filled only when the config's value is null or empty and the fallback is
        // not, so values already set always win. With the field initializers alone, only the uid
        // "1" applies.
        if (string.IsNullOrEmpty(config.DlapUid) && !string.IsNullOrEmpty(DefaultUid))
        {
            config.DlapUid = DefaultUid;
        }
        if (string.IsNullOrEmpty(config.BaseUrl) && !string.IsNullOrEmpty(DefaultDomain))
        {
            config.BaseUrl = DefaultDomain;
        }
        if (string.IsNullOrEmpty(config.UserFirstName) && !string.IsNullOrEmpty(FirstName))
        {
            config.UserFirstName = FirstName;
        }
        if (string.IsNullOrEmpty(config.UserLastName) && !string.IsNullOrEmpty(LastName))
        {
            config.UserLastName = LastName;
        }
    }
}
