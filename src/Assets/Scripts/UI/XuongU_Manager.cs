/*
 * Builds a list of selectable bet items (cuoc), tracks which ones are chosen and how many times,
 * and sends the choice to the server. LoadListItems creates one prefab row for each title and
 * wires its add and remove buttons to AddItem and RemoveItem. Both handlers edit cuocDaChon, fall
 * back to the entry at position 0 when nothing else is chosen, recolor the row texts, and finish
 * with HienThiCuoc, which writes the summary into _txtCuocXuong. Xuong_OnClick sends the ids and
 * counts as GAME_RESULT, while XuongTuDong_OnClick sends the same request with no data.
 * LoadListItems must run before ClearSelected or any button handler.
 */
using Syrevia.Chan;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Syrevia
{
    /// <summary>
    /// One selectable item. count is how many times it is chosen and is capped by maxCount. order
    /// sets its place in cuocDaChon after AddItem sorts the list.
    /// </summary>
    [System.Serializable]
    public class CuocXuongItem
    {
        public int id;
        public int count;
        public int maxCount;
        public int order;
        public string title;
        public Button.ButtonClickedEvent buttonAddClick;
        public Button.ButtonClickedEvent buttonRemoveClick;
    }


    public class XuongU_Manager : MonoBehaviour
    {
        public GameObject _panelListItem;
        public Text _txtCuocXuong;
        /// <summary>
        /// The current choice, in the order used both for the summary and for the request.
        /// LoadListItems creates a new list each time it runs.
        /// </summary>
        private List<CuocXuongItem> cuocDaChon;
        /// <summary>
        /// Parallel lists kept from LoadListItems and read by the same index. Position 0 supplies
        /// the default entry that is used whenever the choice would otherwise be empty.
        /// </summary>
        private List<int> _listId;
        private List<int> _listMaxCount;
        private List<string> _listTitle;
        private List<int> _listOrder;

        /// <summary>
        /// All four lists are read at each index below listTitle.Count, so the other three must be
        /// at least that long.
        /// </summary>
        public void LoadListItems(List<int> listId, List<string> listTitle, List<int> listMaxCount, List<int> listOrder)
        {
            _listId = listId;
            _listTitle = listTitle;
            _listMaxCount = listMaxCount;
            _listOrder = listOrder;

            cuocDaChon = new List<CuocXuongItem>();
            foreach (Transform oldItem in _panelListItem.transform)
            {
                Destroy(oldItem.gameObject); // tải lại bàn: bỏ danh sách cũ
            }

            List<CuocXuongItem> items = new List<CuocXuongItem>();

            for (int i = 0; i < listTitle.Count; i++)
            {
                CuocXuongItem item = new CuocXuongItem();
                GameObject interfaceItem = (GameObject)Instantiate(Resources.Load("Prefaps/Chan/CuocU"));
                item.id = listId[i];
                item.title = listTitle[i];
                item.count = 0;
                item.maxCount = listMaxCount[i];
                item.order = listOrder[i];
                item.buttonAddClick = new Button.ButtonClickedEvent();
                // item and interfaceItem are declared inside the loop, so each delegate captures
                // its own pair, and each button edits only its own row and entry.
                item.buttonAddClick.AddListener(delegate ()
                {
                    AddItem(item, interfaceItem);
                });
                item.buttonRemoveClick = new Button.ButtonClickedEvent();
                item.buttonRemoveClick.AddListener(delegate ()
                {
                    RemoveItem(item, interfaceItem);
                });

                items.Add(item);

                interfaceItem.name = string.Format("Cuoc_{0}", item.id);
                interfaceItem.GetComponentInChildren<Text>().text = item.title;

                if (item.id == 0)// mặc định là xuông thường
                {
                    // The id 0 row starts chosen, with count 1 and the highlight color. cuocDaChon
                    // holds this same object.
                    item.count = 1;
                    cuocDaChon.Add(item);
                    interfaceItem.GetComponentInChildren<Text>().color = new Color(165f / 255f, 41f / 255f, 244f / 255f);
                }
                // Replaces the prefab button's onClick event object instead of adding a listener
                // to the existing one.
                interfaceItem.transform.FindChild("btnAdd").gameObject.GetComponent<Button>().onClick = item.buttonAddClick;

                interfaceItem.transform.FindChild("btnRemove").gameObject.GetComponent<Button>().onClick = item.buttonRemoveClick;

                interfaceItem.transform.SetParent(_panelListItem.transform);
                interfaceItem.transform.localScale = new Vector3(1, 1);
            }

            HienThiCuoc();
        }

        /// <summary>
        /// Restores the default choice. It clears cuocDaChon, turns every row except id 0 white
        /// with its plain title, and gives the id 0 row the highlight color. It then adds a new
        /// default entry built from position 0 of the cached lists. That entry is a separate object
        /// from the one captured by the id 0 row's buttons.
        /// </summary>
        public void ClearSelected()
        {
            cuocDaChon.Clear();
            _txtCuocXuong.text = "Xuông ";
            for (int i = 0; i < _listTitle.Count; i++)
            {
                GameObject itemObj = _panelListItem.transform.FindChild(string.Format("Cuoc_{0}", _listId[i])).gameObject;
                if (itemObj != null)
                {
                    Text itemText = itemObj.GetComponentInChildren<Text>();
                    if (itemText != null)
                    {
                        if (_listId[i] == 0) // xuông thường
                        {
                            itemText.color = new Color(165f / 255f, 41f / 255f, 244f / 255f);
                        }
                        else
                        {
                            itemText.color = new Color(1f, 1f, 1f);
                            itemText.text = string.Format("{0}", _listTitle[i]);
                        }
                    }
                }
            }

            //default là xuông thường
            cuocDaChon.Add(new CuocXuongItem()
            {
                id = _listId[0],
                title = _listTitle[0],
                count = 1,
                maxCount = _listMaxCount[0],
                order = _listOrder[0]
            });
        }

        /// <summary>
        /// Pressing add on the id 0 row resets everything to the default. For any other row, an
        /// item already chosen has its count raised, and once the count passes maxCount it drops
        /// out instead. For example, with maxCount 2, three clicks give 1, then 2, then removal. An
        /// item not yet chosen enters with count 1. The list is then sorted by order, and a default
        /// entry that ends up first next to other items is removed.
        /// </summary>
        private void AddItem(CuocXuongItem item, GameObject interfaceItem)
        {
            int index = -1;
            Text itemText = interfaceItem.GetComponentInChildren<Text>();
            if (item.id == 0) // xuông thường khi nhấn nút Add
            {
                ClearSelected();
                HienThiCuoc();
                return;
            }
            for (int i = 0; i < cuocDaChon.Count; i++)
            {
                if (cuocDaChon[i].id == item.id)
                {
                    index = i;
                    cuocDaChon[i].count++;
                    if (cuocDaChon[i].count > cuocDaChon[i].maxCount)
                    {
                        // Going past maxCount deselects the item and restores its white title with
                        // no count suffix.
                        cuocDaChon.RemoveAt(i);

                        itemText.color = new Color(1f, 1f, 1f);
                        itemText.text = string.Format("{0}", item.title);
                        //clear hết nếu cuocDaChon = 0
                        if (cuocDaChon.Count == 0)
                        {
                            //default là xuông thường
                            _panelListItem.transform.FindChild(string.Format("Cuoc_{0}", _listId[0])).GetComponentInChildren<Text>().color = new Color(165f / 255f, 41f / 255f, 244f / 255f);
                            // If that removal left the list empty, the default is chosen again,
                            // using a new entry.
                            cuocDaChon.Add(new CuocXuongItem()
                            {
                                id = _listId[0],
                                title = _listTitle[0],
                                count = 1,
                                maxCount = _listMaxCount[0],
                                order = _listOrder[0]
                            });
                        }
                    }
                    else
                    {
                        itemText.color = new Color(165f / 255f, 41f / 255f, 244f / 255f);
                        // The suffix appears only from count 2 on. For example, a title T at count
                        // 3 reads "T x3".
                        if (cuocDaChon[i].count > 1)
                            interfaceItem.GetComponentInChildren<Text>().text = string.Format("{0} x{1}", item.title, item.count);
                    }
                    break;
                }
            }

            // index is still -1 only when the item was not chosen yet. Its count is reset to 1
            // here, which also discards a count that is still above maxCount from an earlier
            // removal.
            if (index == -1)
            {
                item.count = 1;
                cuocDaChon.Add(item);
                itemText.color = new Color(165f / 255f, 41f / 255f, 244f / 255f);
            }
            //order
            cuocDaChon = cuocDaChon.OrderBy(o => o.order).ToList();
            if (cuocDaChon.Count > 1 && cuocDaChon[0].id == 0)//khi danh sách lớn hơn 1 tức có ít nhất 2 cược trở lên => loại cược xuông thường đầu tiên
            {
                GameObject itemObj = _panelListItem.transform.FindChild(string.Format("Cuoc_{0}", cuocDaChon[0].id)).gameObject;
                if (itemObj != null)
                {
                    itemObj.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f);
                }
                // Runs after the default row's text turns white, so the default is dropped once
                // any other item is chosen.
                cuocDaChon.RemoveAt(0);
            }


            HienThiCuoc();

        }

        /// <summary>
        /// Lowers the count of a chosen item and removes the item when the count reaches 0. The row
        /// is turned white first and highlighted again only while its count stays above 0. Removing
        /// an item that is not chosen changes only its color. If the list becomes empty, the
        /// default entry is added back.
        /// </summary>
        private void RemoveItem(CuocXuongItem item, GameObject interfaceItem)
        {
            Text itemText = interfaceItem.GetComponentInChildren<Text>();

            itemText.color = new Color(1f, 1f, 1f);

            int index = -1;
            for (int i = 0; i < cuocDaChon.Count; i++)
            {
                if (cuocDaChon[i].id == item.id)
                {
                    cuocDaChon[i].count--;
                    // The text shows "title xN" only for counts above 1, and the plain title
                    // otherwise.
                    itemText.text = cuocDaChon[i].count > 1 ? string.Format("{0} x{1}", item.title, cuocDaChon[i].count) : item.title;
                    if (cuocDaChon[i].count > 0) itemText.color = new Color(165f / 255f, 41f / 255f, 244f / 255f); // vẫn còn chọn
                    if (cuocDaChon[i].count <= 0)
                    {
                        index = i;
                    }
                    break;
                }
            }
            if (index != -1)
            {
                cuocDaChon.RemoveAt(index);
            }

            if (cuocDaChon.Count == 0)//nếu xoá hết thì xuông thường là mặc định
            {
                _panelListItem.transform.FindChild(string.Format("Cuoc_{0}", _listId[0])).GetComponentInChildren<Text>().color = new Color(165f / 255f, 41f / 255f, 244f / 255f);
                cuocDaChon.Add(new CuocXuongItem()
                {
                    id = _listId[0],
                    title = _listTitle[0],
                    count = 1,
                    maxCount = _listMaxCount[0],
                    order = _listOrder[0]
                });
            }
            HienThiCuoc();
        }

        /// <summary>
        /// Joins the entries with no separator. An entry with a count above 1 is prefixed by that
        /// count, so count 2 of A followed by B gives "2 AB".
        /// </summary>
        private void HienThiCuoc()
        {
            string cuoc = string.Empty;
            for (int i = 0; i < cuocDaChon.Count; i++)
            {
                if (cuocDaChon[i].count > 1)
                {
                    cuoc += string.Format("{0} {1}", cuocDaChon[i].count, cuocDaChon[i].title);
                }
                else
                {
                    cuoc += cuocDaChon[i].title;
                }
            }

            _txtCuocXuong.text = cuoc;
        }


        /// <summary>
        /// Closes the result dialog, then sends the chosen ids and counts as two parallel int
        /// arrays in a GAME_RESULT request to the last joined room. Nothing is sent when the
        /// summary text is empty.
        /// </summary>
        public void Xuong_OnClick()
        {
            CloseResultDialog();
            string cuoc = _txtCuocXuong.text;
            if (cuoc.Length == 0)
                return;

            // Only the summary text is reset to its prefix. cuocDaChon is left unchanged, so the
            // same choice is still held afterwards.
            _txtCuocXuong.text = "Xuông ";
            ISFSObject data = SFSObject.NewInstance();
            int count = cuocDaChon.Count;
            int[] listId = new int[count];
            int[] listCount = new int[count];
            // An empty choice still sends the position 0 entry with count 1.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    listId[i] = cuocDaChon[i].id;
                    listCount[i] = cuocDaChon[i].count;
                }
            }
            else
            {
                //default là xuông thường
                listId = new int[] { _listId[0] };
                listCount = new int[] { 1 };
            }
            data.PutIntArray(Constants.PARS_LIST_CUOC_ID, listId);
            data.PutIntArray(Constants.PARS_LIST_CUOC_COUNT, listCount);
            GameManager g = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            g.sfs.Send(new ExtensionRequest("GAME_RESULT", data, g.sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Uses the same empty-summary guard and text reset as Xuong_OnClick, but its GAME_RESULT
        /// request carries an empty object with no ids or counts.
        /// </summary>
        public void XuongTuDong_OnClick()
        {
            CloseResultDialog();
            string cuoc = _txtCuocXuong.text;
            if (cuoc.Length == 0)
                return;

            _txtCuocXuong.text = "Xuông ";
            ISFSObject data = SFSObject.NewInstance();
            GameManager g = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            g.sfs.Send(new ExtensionRequest("GAME_RESULT", data, g.sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Hides the object tagged ChooseResultDialog when one is found and active, and does
        /// nothing otherwise.
        /// </summary>
        private void CloseResultDialog()
        {
            GameObject resultDialog = GameObject.FindGameObjectWithTag("ChooseResultDialog");
            if (resultDialog != null && resultDialog.activeSelf)
            {
                resultDialog.SetActive(false);
            }
        }
    }
}
