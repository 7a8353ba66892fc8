/*
 * Platform hooks for push registration and fetching messages not yet received.
 */
using System.Threading.Tasks;

namespace Prirovo.Interfaces
{
    public interface IUtility
    {
        void Register();
        Task GetNotRecievedMessages();
    }
}
