/*
 * Routes named notifications from senders to registered observers. NotificationCenter keeps one
 * Notification per name in a hashtable and creates it on the first AddObserver for that name; each
 * Notification holds its observers without duplicates. PostNotification looks the name up and
 * calls OnNotificationReceived on each observer in the order they were added, passing the name,
 * sender and user data. A name that nobody has registered is ignored. DefaultCenter creates one
 * shared instance on first use, although separate centers can still be constructed.
 */
namespace AppFramework.Notification
{
    using System.Collections;
    using System.Collections.Generic;

    class Notification
    {
        private readonly string _notificationName = "";
        public List<INotificationObserver> ObserverList { get; set; }

        internal Notification(string notificationName)
        {
            _notificationName = notificationName;
            ObserverList = new List<INotificationObserver>();
        }

        public void AddObserver(INotificationObserver observer)
        {
            // A second add of the same observer is ignored, so it is called once per post.
            if (!ObserverList.Contains(observer))
            {
                ObserverList.Add(observer);
            }
        }

        public void RemoveObserver(INotificationObserver observer)
        {
            if (ObserverList.Contains(observer))
            {
                ObserverList.Remove(observer);
            }
        }

        public void PostNotification(object sender, object userData)
        {
            // A copy, so that an observer may remove itself while it is notified.
            var observers = ObserverList.ToArray();
            for (var i = 0; i < observers.Length; i++)
            {
                var observer = observers[i];
                // Null entries in the list are skipped.
                observer?.OnNotificationReceived(_notificationName, sender, userData);
            }
        }
    }

    /// <summary>
    ///  singleton class
    /// </summary>
    public class NotificationCenter
    {
        private readonly Hashtable _notificationTable = new Hashtable();
        private static NotificationCenter _notiCenter;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static NotificationCenter DefaultCenter => _notiCenter ?? (_notiCenter = new NotificationCenter());

        public void AddObserver(INotificationObserver observer, string notificationName)
        {
            if (_notificationTable.ContainsKey(notificationName))
            {
                var notification = _notificationTable[notificationName] as Notification;
                notification.AddObserver(observer);
            }
            else
            {
                var notification = new Notification(notificationName);
                // The first observer for a name creates that name's Notification; it is never
                // removed from the table afterwards.
                _notificationTable.Add(notificationName, notification);
                notification.AddObserver(observer);
            }
        }

        /// <summary>
        /// Removes the observer from every name; a Notification whose list becomes empty stays in
        /// the table.
        /// </summary>
        public void RemoveObserver(INotificationObserver observer)
        {
            foreach (Notification notification in _notificationTable.Values)
            {
                notification.RemoveObserver(observer);
            }
        }

        public void PostNotification(object sender, string notificationName, object userData)
        {
            if (_notificationTable.ContainsKey(notificationName))
            {
                var notification = _notificationTable[notificationName] as Notification;
                notification.PostNotification(sender, userData);
            }
        }
    }
}
