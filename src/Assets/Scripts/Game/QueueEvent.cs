/*
 * Pairs a command name with its parameter object, both set once in the constructor and read-only
 * from outside.
 */
using Sfs2X.Entities.Data;

namespace Syrevia
{
    public class QueueEvent
    {
        public string Command { get; private set; }
        public SFSObject Params { get; private set; }

        public QueueEvent(string cmd, SFSObject pars)
        {
            Command = cmd;
            Params = pars;
        }
    }
}
