using System;
using System.Collections.Generic;
using UnityEngine;

public struct UniWebViewMessage {
    public UniWebViewMessage(string rawMessage) : this() {
        this.rawMessage = rawMessage;

        // A message without "://" gives fewer than two parts and is rejected below.
        string[] uriComponents = rawMessage.Split(new string[] { "://" }, StringSplitOptions.None);

        if (uriComponents.Length >= 2) {
            scheme = uriComponents[0];
            string rawBody = String.Empty;
            for (int i = 1; i < uriComponents.Length; i++) {
                rawBody += (i > 1 ? "://" : "") + uriComponents[i];
            }

            // Only the text between the first and second '?' is read as arguments.
            string[] bodyComponents = rawBody.Split(new char[] { '?' });

            path = bodyComponents[0];

            args = new Dictionary<string, string>();
            if (bodyComponents.Length > 1) {
                string[] pairs = bodyComponents[1].Split(new char[] { '&' });
                foreach (string pair in pairs) {
                    string[] components = pair.Split(new char[] { '=' });
                    if (components.Length > 1) {
                        // Pairs without '=' are skipped, a repeated key keeps its last value, and
                        // only the value is unescaped.
                        args[components[0]] = WWW.UnEscapeURL(components[1]);
                    }
                }
            }
        } else {
            // On this path scheme, path and args are left null.
            Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
        }
    }

    /// <summary>
    /// The raw message string.
    /// </summary>
    public string rawMessage { get; private set; }

    /// <summary>
    /// The scheme of the message. For "uniwebview://my/message?a=1&b=2", it will be "uniwebview".
    /// </summary>
    public string scheme { get; private set; }

    /// <summary>
    /// The path of the message. For "uniwebview://my/message?a=1&b=2", it will be "my/message"
    /// </summary>
    public string path { get; private set; }

    /// <summary>
    /// The arguments. For "uniwebview://my/message?a=1&b=2" sample, you will get a="1" and b="2".
    /// </summary>
    public Dictionary<string, string> args { get; private set; }
}
