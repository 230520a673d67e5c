/*
 * Declares a reset by user name and a kill for implementing types.
 */
namespace De.Zenmenia.Socket.Tools
{
    public interface ISingelton
    {

        void ManagedReset(String userName);

        void ManagedKill();
    }
}
