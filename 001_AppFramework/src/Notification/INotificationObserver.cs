/*
 * Implementers receive named notifications together with their sender and extra user data.
 */
namespace AppFramework.Notification
{
	public interface INotificationObserver
	{
		void OnNotificationReceived( string notificationName, object sender, object userData );
	}
}
