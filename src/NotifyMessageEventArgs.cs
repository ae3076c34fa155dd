/*
 * Immutable payload of App.NotifyMessage: the message text and its MessageType. MainWindow uses
 * the type to choose the popup colour and header.
 */
using System;

namespace VelmeTo;
public class NotifyMessageEventArgs : EventArgs
{
    public MessageType Type { get; }
    public string Message { get; }

    public NotifyMessageEventArgs(MessageType type, string message)
    {
        Type = type;
        Message = message;
    }
}
