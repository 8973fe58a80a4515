/*
 * Keeps one row per other player showing a name and two money figures, biên at cell 1 and kê at
 * cell 2. Set fills a slot and records its user name, and SetBien and SetKe later find that slot
 * by name and animate the figure with Commons.CurrencyChange. Clear hides the rows and forgets the
 * names, so change calls only affect users Set again afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.BaCay
{
    // Bảng tiền biên và tiền kê cửa giữa mình với từng người chơi khác (4 dòng)
    public class BetInfo : MonoBehaviour
    {
        // Mỗi dòng: con 0 tên, con 1 tiền biên, con 2 tiền kê
        public GameObject[] rows;

        /// <summary>
        /// Slot i holds the user name of rows[i]; null marks a slot that Clear emptied.
        /// </summary>
        private string[] _userNames = new string[4];

        public void Clear()
        {
            for (int i = 0; i < rows.Length; i++)
            {
                _userNames[i] = null;
                rows[i].SetActive(false);
            }
        }

        /// <summary>
        /// slot indexes both rows and _userNames, so it must be 0..3. N0 drops decimals and groups
        /// digits, so 1234567.5 shows as 1,234,568 under an en-US culture.
        /// </summary>
        public void Set(int slot, string userName, string displayName, double bienCash, double keCash)
        {
            _userNames[slot] = userName;
            rows[slot].SetActive(true);
            Cell(slot, 0).text = displayName;
            Cell(slot, 1).text = string.Format("{0:N0}", bienCash);
            Cell(slot, 2).text = string.Format("{0:N0}", keCash);
        }

        public void SetKe(string userName, double newCash, double oldCash)
        {
            Change(userName, 2, oldCash, newCash);
        }

        public void SetBien(string userName, double betCash, double oldCash)
        {
            Change(userName, 1, oldCash, betCash);
        }

        private void Change(string userName, int cell, double from, double to)
        {
            // An unknown user gives -1 and the call does nothing, with no error.
            int slot = System.Array.IndexOf(_userNames, userName);
            if (slot >= 0)
            {
                StartCoroutine(Commons.CurrencyChange(Cell(slot, cell), from, to));
            }
        }

        private Text Cell(int slot, int cell)
        {
            return rows[slot].transform.GetChild(cell).GetComponent<Text>();
        }
    }
}
