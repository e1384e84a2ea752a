// Stand-in for Plugin.Messaging (Xam.Plugins.Messaging): the phone's mail and SMS apps.
// A message sent goes into an outbox that the driver reads, and is printed.
using System;
using System.Collections.Concurrent;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public sealed class Message
    {
        public string Kind { get; internal set; }
        public string To { get; internal set; }
        public string Subject { get; internal set; }
        public string Body { get; internal set; }
    }

    public sealed class Messaging
    {
        public ConcurrentQueue<Message> Outbox { get; } = new ConcurrentQueue<Message>();
        public EmailMessenger EmailMessenger { get; }
        public SmsMessenger SmsMessenger { get; }

        internal Messaging()
        {
            EmailMessenger = new EmailMessenger(this);
            SmsMessenger = new SmsMessenger(this);
        }

        internal void Send(Message message)
        {
            Outbox.Enqueue(message);
            Console.WriteLine("[{0} to {1}] {2}\n{3}", message.Kind, message.To, message.Subject, message.Body);
        }
    }

    public sealed class EmailMessenger
    {
        readonly Messaging messaging;
        internal EmailMessenger(Messaging messaging) { this.messaging = messaging; }

        // Whether the phone has a mail account set up.
        public bool CanSendEmail { get; set; } = true;

        /// <summary>
        /// The message is queued and printed at once; the real plugin instead opens the phone's
        /// mail app with it filled in, and the user sends it.
        /// </summary>
        public void SendEmail(string to, string subject, string message) =>
            messaging.Send(new Message { Kind = "Email", To = to, Subject = subject, Body = message });
    }

    public sealed class SmsMessenger
    {
        readonly Messaging messaging;
        internal SmsMessenger(Messaging messaging) { this.messaging = messaging; }

        public bool CanSendSms { get; set; } = true;

        /// <summary>
        /// The real plugin opens the phone's SMS app here instead.
        /// </summary>
        public void SendSms(string recipient, string message) =>
            messaging.Send(new Message { Kind = "SMS", To = recipient, Body = message });
    }
}
