// Stand-in for the native billing plug-in (Java class "com.example.plugin.Billing"): every purchase answers unpaid ("0") unless a test set AnswersPaid.
using UnityEngine;

public class BillingService
{
    public const string JavaClassName = "com.example.plugin.Billing";

    /// <summary>Off: every purchase answers "0" (unpaid). Only a test's own call sets it, to get "1" (paid).</summary>
    public static bool AnswersPaid { get; set; }

    /// <summary>Makes AndroidJavaClass(JavaClassName) reach this stand-in.</summary>
    public static void Register()
    {
        EngineHost.RegisterJavaClass(JavaClassName, () => new BillingService());
    }

    /// <summary>Answers at once, as the store's UnitySendMessage would: methodName(answer) on the object named objectName.</summary>
    public static void purchase(string productNumber, string itemId, string objectName, string methodName)
    {
        GameObject.Find(objectName).SendMessage(methodName, AnswersPaid ? "1" : "0");
    }
}
