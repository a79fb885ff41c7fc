using System;

[Serializable]
public class ChatHistory
{
    /// <summary>
    /// The name and isEvent fields are not used by the chat log.
    /// </summary>
    public string name;
    public string chat;
    public bool isPlayer;
    public bool isEvent;
}
