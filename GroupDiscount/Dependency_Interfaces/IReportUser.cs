/*
 * Contract for sending an email about a user within a group.
 */
namespace GroupDiscount.Dependency_Interfaces
{
    public interface IReportUser
    {
        void SendEmail(string userID, string username, string groupID);
    }
}
