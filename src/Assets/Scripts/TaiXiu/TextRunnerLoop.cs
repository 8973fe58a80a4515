/*
 * A text runner that scrolls any non-empty text, whatever its length compared with maxLength.
 */
namespace Syrevia
{
    public class TextRunnerLoop : TextRunner
    {
        protected override bool IsRunning(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
