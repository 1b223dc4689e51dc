using UnityEngine;

/// <summary>
/// UniWebViewHelper is a helper utils for UniWebView. 
/// </summary>
public class UniWebViewHelper {

    /// <summary>
    /// Always returns false here, whatever the platform or display.
    /// </summary>
    public static bool RunningOnRetinaIOS() {
        return false;
    }
}
