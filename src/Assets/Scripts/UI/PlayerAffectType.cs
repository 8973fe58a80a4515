/*
 * Kinds of result effect a player can show: nothing, a win, a loss, or a cash gain.
 */
namespace Syrevia
{
    public enum PlayerAffectType
    {
        NOTHING,
        WIN,
        LOSE,
        EARN_CASH
    }
}
