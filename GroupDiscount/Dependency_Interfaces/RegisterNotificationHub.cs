/*
 * Contract with a single parameterless Register call for notification-hub registration.
 */
namespace GroupDiscount.Dependency_Interfaces
{
    public interface RegisterNotificationHub
    {
        void Register();
    }
}
