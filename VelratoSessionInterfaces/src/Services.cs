/*
 * Declares the two session services that the request handlers resolve and call.
 */
namespace Velrato.Session.Interfaces
{
    public interface IUserSessionHandlerService
    {
        void RemoveSession();
    }

    public interface ISessionTimeoutHandlerService
    {
        void ResetTimeout();
    }
}
