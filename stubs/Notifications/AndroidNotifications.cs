// Stand-in for the Area730 Android local notifications plugin (Area730.Notifications): scheduled
// notifications are recorded in AndroidNotifications.Scheduled and printed to standard output; none is shown.
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
    public class Notification
    {
        internal Notification(int id, string title, string body, TimeSpan delay)
        {
            Id = id;
            Title = title;
            Body = body;
            Delay = delay;
        }

        public int Id { get; }
        public string Title { get; }
        public string Body { get; }
        public TimeSpan Delay { get; }
    }

    public class NotificationBuilder
    {
        readonly int id;
        readonly string title;
        readonly string body;
        TimeSpan delay;

        public NotificationBuilder(int id, string title, string body)
        {
            this.id = id;
            this.title = title;
            this.body = body;
        }

        // Icons, colour and ticker only change how it would look.
        public NotificationBuilder setSmallIcon(string name) => this;
        public NotificationBuilder setLargeIcon(string name) => this;
        public NotificationBuilder setColor(string hex) => this;
        public NotificationBuilder setTicker(string text) => this;
        public NotificationBuilder setDelay(TimeSpan delay) { this.delay = delay; return this; }

        public Notification build() => new Notification(id, title, body, delay);
    }

    public class AndroidNotifications
    {
        /// <summary>The notifications scheduled and not cancelled, in scheduling order.</summary>
        public static readonly List<Notification> Scheduled = new List<Notification>();

        /// <summary>Schedules it; one with the same id replaces the earlier one, as on Android.</summary>
        public static void scheduleNotification(Notification notification)
        {
            Scheduled.RemoveAll(n => n.Id == notification.Id);
            Scheduled.Add(notification);
            Console.WriteLine("[Notification] #" + notification.Id + " in " + notification.Delay + ": " +
                                    notification.Title + ": " + notification.Body);
        }

        public static void cancelNotification(int id)
        {
            if (Scheduled.RemoveAll(n => n.Id == id) > 0) Console.Error.WriteLine("[Notification] #" + id + " cancelled");
        }

        /// <summary>Clears the notifications on screen: none are ever shown here.</summary>
        public static void clearAll() { }
    }
}
