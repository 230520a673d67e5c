/*
 * Defines a class with only an empty parameterless constructor and no other members.
 */
namespace De.Zenmenia.Socket.Tools
{
    public class SocketTools
    {
        public SocketTools()
        {
        }
    }
}
