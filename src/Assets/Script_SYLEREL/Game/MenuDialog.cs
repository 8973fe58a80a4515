using UnityEngine;

namespace Syrevia.Game
{
    // The menu dialog of the lobby screens; the leaderboard only declares it.
    public class MenuDialog : MonoBehaviour
    {
    }
}
