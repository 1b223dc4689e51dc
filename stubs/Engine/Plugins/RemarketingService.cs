// Stand-in for the native remarketing plug-in (Java class "com.example.plugin.Remarketing"): records each tag it is sent.
using System.Collections.Generic;
using UnityEngine;

public class RemarketingService
{
    public const string JavaClassName = "com.example.plugin.Remarketing";

    /// <summary>The tags sent, oldest first.</summary>
    public static readonly List<string> Tags = new List<string>();

    /// <summary>Makes AndroidJavaClass(JavaClassName) reach this stand-in.</summary>
    public static void Register()
    {
        EngineHost.RegisterJavaClass(JavaClassName, typeof(RemarketingService));
    }

    public static void sendTag(string tag)
    {
        Tags.Add(tag);
    }
}
