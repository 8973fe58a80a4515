/*
 * Pairs a name with a click event whose listeners are set in Unity's Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace Syrevia.Game
{
    [Serializable]
    public class AvatarItem
    {
        public string avatarName;
        public Button.ButtonClickedEvent changeAvatar;
    }
}
