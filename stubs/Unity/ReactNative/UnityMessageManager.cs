// Stand-in for the React Native bridge's UnityMessageManager: React Native calls onMessage through
// UnitySendMessage; messages to React Native are printed.
using System;
using UnityEngine;

public class UnityMessageManager : MonoBehaviour
{
    private static UnityMessageManager instance;

    public delegate void MessageDelegate(string message);

    public event MessageDelegate OnMessage;

    public static UnityMessageManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("UnityMessageManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<UnityMessageManager>();
            }
            return instance;
        }
    }

    /// <summary>The last message sent to React Native.</summary>
    public string lastMessageToRN { get; private set; }

    public void SendMessageToRN(string message)
    {
        lastMessageToRN = message;
        Console.WriteLine("to React Native: " + message);
    }

    public void onMessage(string message)
    {
        if (OnMessage != null)
        {
            OnMessage(message);
        }
    }
}
