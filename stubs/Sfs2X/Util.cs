// Stand-in for the Sfs2X client API (SmartFoxServer 2X), written from its callers: connection settings and log levels.
namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 9933;
        public string Zone { get; set; }
    }
}

namespace Sfs2X.Logging
{
    // Imported by two lobby files; nothing in it is used yet.
    public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }
}
