// Stand-in for the com.studios.taprobana chat package: the request types that AIChatBotMgr builds and sends as JSON,
// written from its calls.
using System.Collections.Generic;

namespace com.studios.taprobana
{
    public static class Roles
    {
        public const string SYSTEM = "system";
        public const string USER = "user";
    }

    public class Message
    {
        public string Role;
        public string Content;

        public Message(string role, string content)
        {
            Role = role;
            Content = content;
        }
    }

    public class ChatCompletionsRequest
    {
        public string Model;
        public List<Message> Messages = new List<Message>();
        public List<object> Functions = new List<object>();

        public void AddMessage(Message message) => Messages.Add(message);
    }

    // The server's error answer; AIChatBotMgr reads none of its members.
    public class ErrorInfo { }
}
