// Stand-in for the native billing plug-in (Java class "com.example.plugin.Billing"): every purchase answers unpaid ("0").
using UnityEngine;

public class BillingService
{
    public const string JavaClassName = "com.example.plugin.Billing";

    /// <summary>Makes AndroidJavaClass(JavaClassName) reach this stand-in.</summary>
    public static void Register()
    {
        EngineHost.RegisterJavaClass(JavaClassName, typeof(BillingService));
    }

    /// <summary>Answers at once, as the store's UnitySendMessage would: methodName(answer) on the object named objectName.</summary>
    public static void purchase(string productNumber, string itemId, string objectName, string methodName)
    {
        GameObject.Find(objectName).SendMessage(methodName, "0");
    }
}
