/*
 * Names one card, the seat number to send it to and the phom's index in that seat's CardFlip. The
 * parameterless constructor sets all three to -1 as unset, and ToString joins them with commas,
 * e.g. "12, 2, 0".
 */
namespace Syrevia.TaLa
{
    public class CardSend
    {
        public int CardToSend;
        public int SendToNoPlayer;
        public int IndexOfPhom;

        public CardSend()
        {
            CardToSend = -1;
            SendToNoPlayer = -1;
            IndexOfPhom = -1;
        }
        public CardSend(int cardtosend, int sendtoplayer, int indexofphom)
        {
            CardToSend = cardtosend;
            SendToNoPlayer = sendtoplayer;
            IndexOfPhom = indexofphom;
        }

        public override string ToString()
        {
            return CardToSend + ", " + SendToNoPlayer + ", " + IndexOfPhom;
        }
    }
}
