/*
 * Serializable data holder for one friend entry, carrying identity, display fields, numeric flags
 * and two assignable click events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.Game
{
    [Serializable]
    public class FriendItem
    {
        public string userId;
        public string username;
        public string avatar;
        public float star;
        public int type;
        public int state;
        public Button.ButtonClickedEvent btnAccept, btnRemove;
    }
}
