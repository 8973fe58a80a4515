/*
 * Serializable award record holding code, des, picture and a double price, plus a Button click
 * event named buy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Syrevia.Game
{
    [Serializable]
    public class AwardItem
    {
        public string code;
        public string des;          
        public string picture;       
        public double price;
        public Button.ButtonClickedEvent buy;
    }

}
