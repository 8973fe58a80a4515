/*
 * Room row component pairing display Texts with raw values (roomID, user count, bet amount), a
 * lock Image, and an imgTableType array with an idxTableType number.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Syrevia.Utility;
using Syrevia;
public class RoomEntity : MonoBehaviour
{
    public Button button;
    public int roomID;
    public Text roomNo;	
    public int roomUserCount;
    public Text roomBetMoneyString;	
    public double roomBetMoneyVal;
    public Image imgLock;
    public int idxTableType;
      public Image[] imgTableType;
}
