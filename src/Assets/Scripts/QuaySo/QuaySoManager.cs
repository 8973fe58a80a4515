/*
 * Runs a lucky-spin screen: it fetches the prize configuration and recent winners from a SmartFox
 * extension, puts the prizes for the selected currency onto a ring of highlight slots, sends roll
 * requests, and animates a moving highlight until it stops on each prize ID the server returns.
 * Show must run first, because it sets the connection and registers ResponseReceived; FixedUpdate
 * then pumps SmartFox events so responses are handled on the main thread. Shared state links these
 * steps: awardConfigList caches the parsed config, awardIDList maps slot index to prize ID, and
 * awardIdx holds the highlighted slot between spins, so each animation continues from where the
 * previous one stopped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Scripts.Network;
using Syrevia.Utility;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X;

namespace Syrevia.QuaySo
{
  public class QuaySoManager : MonoBehaviour
  {
    public GameObject quaySoPanel;
    public Button btnKraoSelect;
    public Button btnSilingSelect;
    public Button btnQuay1Lan;
    public Button btnQuay10Lan;
    public Image imgPlayerCoin;
    public Text txtPlayerCash;
    public Text txtFreeRemain;//so lan quay mien phi
    public Image img1LanCoin;
    public Text txt1LanCash;
    public Image img10LanCoin;
    public Text txt10LanCash;
    public ScrollRect recentAwardHolder;
    public GameObject awards1LanHolder;
    public GameObject awards10LanHolder;
    public Transform awardListHolder;
    /// <summary>
    /// Filled in Awake in hierarchy order; a slot's index here is the index that awardIDList and
    /// awardIdx refer to.
    /// </summary>
    private List<AwardItem> awardList;
    /// <summary>
    /// The active currency. "KMK" selects the RollFreeK and UserCash user variables; any other code
    /// selects RollFreeS and UserCash_S.
    /// </summary>
    private string currencyCode = "KMK";
    private List<string> awardIDList = new List<string>() { };
    /// <summary>
    /// IDs whose importantLevel is 0. These prizes get an extra pause before the stop and a longer
    /// blink.
    /// </summary>
    private List<string> awardIDImportantList = new List<string>() { };
    /// <summary>
    /// Stays -1 until the first LoadConfig sets it to 0. After that it keeps the last highlighted
    /// slot across spins and currency changes.
    /// </summary>
    private int awardIdx = -1;

    private int _freeRemains;
    public int FreeRemains
    {
      get { return _freeRemains; }
      set { _freeRemains = value; txtFreeRemain.text = value.ToString(); }
    }

    private double _quay1LanFee;
    public double Quay1LanFee
    {
      get { return _quay1LanFee; }
      set { _quay1LanFee = value; txt1LanCash.text = Commons.GetFriendlyNumber(value) + "/1 lượt"; }
    }

    private double _quay10LanFee;
    public double Quay10LanFee
    {
      get { return _quay10LanFee; }
      set { _quay10LanFee = value; txt10LanCash.text = Commons.GetFriendlyNumber(value) + "/10 lượt"; }
    }

    private double _playerCash;
    public double PlayerCash
    {
      get { return _playerCash; }
      set
      {
        // Equal values return early so a running count animation is not restarted. Otherwise the
        // previous coroutine is stopped so only one writes txtPlayerCash, and the text counts from
        // the old value to the new one over one second.
        if (_playerCash == value) return;

        if (_playerCashCoroutine != null) StopCoroutine(_playerCashCoroutine);
        _playerCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtPlayerCash, _playerCash, value, 1f, true));
        _playerCash = value;
      }
    }
    private Coroutine _playerCashCoroutine;

    private SmartFox sfs;

    /// <summary>
    /// The recent-award rows are used as a ring of this size; the row at index 9 is overwritten for
    /// each new entry.
    /// </summary>
    private int totalRecentItems = 10;

    /// <summary>
    /// Flattens the grandchildren of awardListHolder, group by group, into awardList, so slot order
    /// follows scene order.
    /// </summary>
    void Awake()
    {
      awardList = new List<AwardItem>();

      for (int i = 0; i < awardListHolder.childCount; i++)
      {
        for (int j = 0; j < awardListHolder.GetChild(i).childCount; j++)
        {
          AwardItem awardItem = awardListHolder.GetChild(i).GetChild(j).GetComponent<AwardItem>();
          awardList.Add(awardItem);
        }
      }
    }

    /// <summary>
    /// Calls Waiting.Stop for every extension response and then routes the three commands used
    /// here; any other cmd is ignored. A roll result runs as a coroutine because its display is
    /// animated.
    /// </summary>
    void ResponseReceived(BaseEvent evt)
    {
      Waiting.Stop();

      string cmd = (string)evt.Params["cmd"];
      ISFSObject pars = (SFSObject)evt.Params["params"];

      switch (cmd)
      {
        case "QUAY_SO_CONFIG": LoadConfig_Response(pars); break;
        case "QUAY_SO_ROLL": StartCoroutine(ShowResult(pars)); break;
        case "QUAY_SO_RECENT_AWARD": RecentAward(pars); break;
      }
    }

    /// <summary>
    /// Per-currency configs, null until the first QUAY_SO_CONFIG response with status true;
    /// LoadConfig reads this list.
    /// </summary>
    List<AwardConfig> awardConfigList;
    bool isConfigLoaded = false;

    /// <summary>
    /// SmartFox queues events until ProcessEvents is called, so the handlers run here on Unity's
    /// main thread; nothing is processed until Show or GetConfig sets sfs.
    /// </summary>
    private void FixedUpdate()
    {
      if (sfs != null) sfs.ProcessEvents();
    }


    #region UI Action

    public void Quay1Lan_OnClick()
    {
      // A single roll is refused only when there are no free spins and cash is below the one-roll
      // fee; with any free spin left, the request is sent regardless of cash.
      if (FreeRemains <= 0 && PlayerCash < Quay1LanFee)
      {
        Hide();
        ModalPanel.Instance().Show("Không đủ coin để quay!!!");
        return;
      }

      ActiveButton(false);
      // Hides every result tile in both holders before the new roll so earlier results do not stay
      // on screen; only the single-result holder is then shown.
      for (int i = awards1LanHolder.transform.childCount - 1; i >= 0; i--)
      {
        awards1LanHolder.transform.GetChild(i).gameObject.SetActive(false);
      }

      for (int i = awards10LanHolder.transform.childCount - 1; i >= 0; i--)
      {
        awards10LanHolder.transform.GetChild(i).gameObject.SetActive(false);
      }

      awards1LanHolder.SetActive(true);
      awards10LanHolder.SetActive(false);

      ISFSObject pars = new SFSObject();
      pars.PutUtfString("currencyCode", currencyCode);
      // quaySoType 0 asks for one roll; Quay10Lan_OnClick sends 1.
      pars.PutInt("quaySoType", 0);

      sfs.Send(new ExtensionRequest("QUAY_SO_ROLL", pars));
    }

    public void Quay10Lan_OnClick()
    {
      double fee = Quay10LanFee;
      // With free spins left, the price is one-roll fees for the spins that are not free, not the
      // ten-roll price. For example, 3 free spins and a 1000 fee give 1000 × 7 = 7000. At 10 or
      // more free spins the fee is zero or negative, so the cash check always passes.
      if (FreeRemains > 0)
      {
        fee = Quay1LanFee * (10 - FreeRemains);
      }

      if (PlayerCash < fee)
      {
        Hide();
        ModalPanel.Instance().Show("Không đủ coin để quay!!!");
        return;
      }

      ActiveButton(false);
      for (int i = awards1LanHolder.transform.childCount - 1; i >= 0; i--)
      {
        awards1LanHolder.transform.GetChild(i).gameObject.SetActive(false);
      }

      for (int i = awards10LanHolder.transform.childCount - 1; i >= 0; i--)
      {
        awards10LanHolder.transform.GetChild(i).gameObject.SetActive(false);
      }

      awards1LanHolder.SetActive(false);
      awards10LanHolder.SetActive(true);

      ISFSObject pars = new SFSObject();
      pars.PutUtfString("currencyCode", currencyCode);
      pars.PutInt("quaySoType", 1);

      sfs.Send(new ExtensionRequest("QUAY_SO_ROLL", pars));
    }

    public void GetConfig()
    {
      sfs = ConnectionManager.Connection;

      ISFSObject pars = new SFSObject();

      sfs.Send(new ExtensionRequest("QUAY_SO_CONFIG", pars));
    }

    public void Show()
    {
      sfs = ConnectionManager.Connection;
      // Removing before adding keeps ResponseReceived registered once, even when Show is called
      // repeatedly.
      sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
      sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

      // The panel starts at zero scale and the coroutine below grows it to full size over 0.3 s,
      // while the root object becomes visible at once.
      quaySoPanel.transform.localScale = Vector3.zero;
      gameObject.transform.localScale = Vector3.one;

      // The config is requested only until it has loaded; later opens reuse awardConfigList and
      // re-read the balances from user variables.
      if (!isConfigLoaded)
      {
        GetConfig();
      }
      else
      {
        LoadConfig(currencyCode);
      }

      StartCoroutine(Commons.MoveObjectToLocalPos(quaySoPanel.gameObject, quaySoPanel.transform.localPosition, Vector3.one, 0.3f, true, false, 0f));
    }

    public void Hide()
    {
      StartCoroutine(hide());
    }

    private IEnumerator hide()
    {
      StartCoroutine(Commons.MoveObjectToLocalPos(quaySoPanel.gameObject, quaySoPanel.transform.localPosition, Vector3.zero, 0.3f, true, false, 0f));
      // Waits slightly longer than the 0.3 s shrink so the panel has finished before the whole
      // root collapses to zero scale.
      yield return new WaitForSeconds(0.4f);
      gameObject.transform.localScale = Vector3.zero;
    }

    #endregion


    #region Server Response Handle

    private void LoadConfig_Response(ISFSObject pars)
    {
      // With status false nothing changes and isConfigLoaded stays false, so the next Show
      // requests the config again.
      if (!pars.GetBool("status")) return;

      ISFSArray config_list = pars.GetSFSArray("quaySoConfigList");
      awardConfigList = new List<AwardConfig>() { };
      for (var i = 0; i < config_list.Size(); i++)
      {
        var item = config_list.GetSFSObject(i);

        AwardConfig awardConfig = new AwardConfig();
        awardConfig.CurrencyCode = item.GetUtfString("currencyCode");
        awardConfig.Quay1LanFee = item.GetDouble("quaySo1LanCash");
        awardConfig.Quay10LanFee = item.GetDouble("quaySo10LanCash");
        awardConfig.AwardList = new List<AwardConfigItem>();
        ISFSArray award_list = item.GetSFSArray("quaySoAwardList");
        for (var j = 0; j < award_list.Size(); j++)
        {
          var configItem = award_list.GetSFSObject(j);

          AwardConfigItem awardConfigItem = new AwardConfigItem();
          awardConfigItem.itemID = configItem.GetUtfString("quaySoItemID");
          awardConfigItem.title = configItem.GetUtfString("quaySoItemTitle");
          awardConfigItem.importantLevel = configItem.GetInt("quaySoItemILevel");
          var icon = configItem.GetUtfString("quaySoItemIcon");

          awardConfig.AwardList.Add(awardConfigItem);

          // Both icon downloads receive i and j so they write into this exact entry; LoadAwardItem
          // waits for both done flags before it uses the entry.
          StartCoroutine(GetIcon(icon, i, j));
          StartCoroutine(GetIconInActive(icon, i, j));
        }

        awardConfigList.Add(awardConfig);
      }

      // Blanks the three text fields of every recent-award row before the rows are refilled from
      // the server list.
      for (int i = 0; i < recentAwardHolder.transform.GetChild(0).childCount; i++)
      {
        Transform item = recentAwardHolder.transform.GetChild(0).GetChild(i);
        item.GetChild(0).GetComponent<Text>().text = string.Empty;
        item.GetChild(1).GetComponent<Text>().text = string.Empty;
        item.GetChild(2).GetComponent<Text>().text = string.Empty;
      }

      ISFSArray recent_awards_list = pars.GetSFSArray("quaySoRecentAwardList");
      // Each entry goes through NewRecentAward, which moves it to the top, so the last entry in
      // the array ends up shown first.
      for (var i = 0; i < recent_awards_list.Size(); i++)
      {
        var item = recent_awards_list.GetSFSObject(i);
        var name = item.GetUtfString("quaySoRecentName");
        var award = item.GetUtfString("quaySoRecentText");

        NewRecentAward(name, award);
      }


      isConfigLoaded = true;

      LoadConfig(currencyCode);
    }

    public void LoadConfig(string _currencyCode)
    {
      if (awardIdx < 0) awardIdx = 0;
      currencyCode = _currencyCode;

      if (currencyCode.Equals("KMK"))
      {
        // The selected currency button gets an opaque white tint; the other gets alpha 1 of 255,
        // which makes it nearly invisible.
        btnKraoSelect.GetComponent<Image>().color = Color.white;
        btnSilingSelect.GetComponent<Image>().color = new Color32(255, 255, 255, 1);

        // A missing RollFreeK variable counts as zero free spins; UserCash is read without any
        // such check.
        FreeRemains = (sfs.MySelf.ContainsVariable("RollFreeK")) ? sfs.MySelf.GetVariable("RollFreeK").GetIntValue() : 0;
        PlayerCash = sfs.MySelf.GetVariable("UserCash").GetDoubleValue();

        imgPlayerCoin.sprite = Resources.Load<Sprite>(string.Format("Sprites/Coins/{0}", "Krao"));
        img1LanCoin.sprite = Resources.Load<Sprite>(string.Format("Sprites/Coins/{0}", "Krao"));
        img10LanCoin.sprite = Resources.Load<Sprite>(string.Format("Sprites/Coins/{0}", "Krao"));
      }
      else
      {
        btnKraoSelect.GetComponent<Image>().color = new Color32(255, 255, 255, 1);
        btnSilingSelect.GetComponent<Image>().color = Color.white;

        FreeRemains = (sfs.MySelf.ContainsVariable("RollFreeS")) ? sfs.MySelf.GetVariable("RollFreeS").GetIntValue() : 0;
        PlayerCash = sfs.MySelf.GetVariable("UserCash_S").GetDoubleValue();

        imgPlayerCoin.sprite = Resources.Load<Sprite>(string.Format("Sprites/Coins/{0}", "Silling"));
        img1LanCoin.sprite = Resources.Load<Sprite>(string.Format("Sprites/Coins/{0}", "Silling"));
        img10LanCoin.sprite = Resources.Load<Sprite>(string.Format("Sprites/Coins/{0}", "Silling"));
      }

      // Both ID lists are rebuilt for the chosen currency, so that slot lookups in the next spin
      // match the prizes shown.
      awardIDImportantList.Clear();
      awardIDList.Clear();

      // Only the first config whose CurrencyCode matches is used. If none matches, the fees keep
      // their old values and both ID lists stay empty.
      for (int i = 0; i < awardConfigList.Count; i++)
      {
        if (awardConfigList[i].CurrencyCode.Equals(currencyCode))
        {
          AwardConfig awardConfig = awardConfigList[i];
          Quay1LanFee = awardConfig.Quay1LanFee;
          Quay10LanFee = awardConfig.Quay10LanFee;

          for (int j = 0; j < awardConfig.AwardList.Count; j++)
          {
            // Prize j goes to slot j and its ID to awardIDList[j], so IndexOf on a result ID gives
            // the slot where the highlight must stop.
            StartCoroutine(LoadAwardItem(j, j, i));
            awardIDList.Add(awardConfig.AwardList[j].itemID);
            if (awardConfig.AwardList[j].importantLevel == 0) awardIDImportantList.Add(awardConfig.AwardList[j].itemID);
          }

          break;
        }
      }

      // Turns the highlight back on at the kept slot after the slots have been reassigned.
      awardList[awardIdx].IsActive = true;
    }

    private void RecentAward(ISFSObject pars)
    {
      var name = pars.GetUtfString("quaySoRecentName");
      var award = pars.GetUtfString("quaySoRecentText");

      NewRecentAward(name, award);
    }

    #endregion


    private void NewRecentAward(string name, string award)
    {
      StartCoroutine(_newRecentAward(name, award));
    }

    private IEnumerator _newRecentAward(string name, string award)
    {
      // Reuses the bottom row (index totalRecentItems - 1) and moves it to the top. The list
      // therefore keeps a fixed number of rows, with the newest first and the oldest overwritten.
      Transform item = recentAwardHolder.transform.GetChild(0).GetChild(totalRecentItems - 1);
      item.GetChild(0).GetComponent<Text>().text = name;
      item.GetChild(1).GetComponent<Text>().text = "Vừa nhận được:";
      item.GetChild(2).GetComponent<Text>().text = award;

      item.SetAsFirstSibling();

      // Waits one second before scrolling the list back to the top to show the new row.
      yield return new WaitForSeconds(1f);
      recentAwardHolder.ScrollToTop();
    }


    #region Show Random Item

    private IEnumerator ShowResult(ISFSObject pars)
    {
      // A rejected roll shows the server's message, unlocks the buttons and closes the panel.
      if (!pars.GetBool("status"))
      {
        ModalPanel.Instance().Show(pars.GetUtfString("message"));
        ActiveButton(true);
        Hide();
        yield break;
      }

      var resultArr = pars.GetUtfStringArray("quaySoResultList");
      // One ID plays the slow single spin; any other length is treated as a ten-roll batch.
      if (resultArr.Length == 1)
      {
        yield return StartCoroutine(ShowResultSlow(resultArr[0]));
      }
      else
      {
        var idList = new List<string>(resultArr);
        yield return StartCoroutine(Quay10Lan(idList));
      }

      ActiveButton(true);

      // Balances are re-read only after the animation, so the cash and free-spin counters change
      // when the prize is revealed.
      if (currencyCode == "KMK")
      {
        PlayerCash = sfs.MySelf.GetVariable("UserCash").GetDoubleValue();
        FreeRemains = (sfs.MySelf.ContainsVariable("RollFreeK")) ? sfs.MySelf.GetVariable("RollFreeK").GetIntValue() : 0;
      }
      else
      {
        PlayerCash = sfs.MySelf.GetVariable("UserCash_S").GetDoubleValue();
        FreeRemains = (sfs.MySelf.ContainsVariable("RollFreeS")) ? sfs.MySelf.GetVariable("RollFreeS").GetIntValue() : 0;
      }

    }

    private IEnumerator ShowResultSlow(string id)
    {
      // The number of full laps before the stop, drawn from Util.randomInt(5, 9).
      int soVong = Util.randomInt(5, 9);

      int resultIdx = awardIDList.IndexOf(id);

      // Total steps are laps × 16 plus the forward distance from awardIdx to the result slot, with
      // one more lap when the result is at or behind the current slot. For example, 6 laps,
      // awardIdx 12 and result 3 give 96 + (3 − 12 + 16) = 103 steps; a result on the same slot
      // adds a full 16.
      int count = soVong * 16;
      if (awardIdx >= resultIdx)
      {
        count += resultIdx - awardIdx + 16;
      }
      else
      {
        count += resultIdx - awardIdx;
      }

      float delay = 0.8f;
      for (int i = 0; i < count; i++)
      {
        awardList[awardIdx].IsActive = false;
        awardIdx++;
        // Wrapping after index 15 treats the ring as 16 slots.
        if (awardIdx > 15) awardIdx = 0;
        awardList[awardIdx].IsActive = true;

        //giam delay
        int reduceIn10 = Util.randomInt(10, 13);
        // The delay starts at 0.8 s and drops by 0.1 per step until it is about 0.1 s, then by
        // 0.01 per step while more than 20 steps remain. Steps between the last 20 and the last 10
        // keep their delay. In the final reduceIn10 steps, where reduceIn10 is redrawn each step,
        // the delay grows by 0.1 per step up to about 1 s.
        if (i < count - 10 && delay > 0.1f) delay -= 0.1f;
        else if (i < count - 20 && delay > 0.01f) delay -= 0.01f;
        else if (i > count - reduceIn10 && delay < 1) delay += 0.1f;

        //slowdown
        if (i == count - 2)
        {
          // On this second-to-last step, one extra second is added to the pause if the highlighted
          // slot or the next one holds an important prize.
          var nextIdx = awardIdx + 1;
          if (nextIdx > 15) nextIdx = 0;

          if (awardIDImportantList.Contains(awardList[awardIdx].ID) || awardIDImportantList.Contains(awardList[nextIdx].ID))
          {
            delay += 1f;
          }
        }


        yield return new WaitForSeconds(delay);
      }

      // The first tile of the single-result holder copies the winning slot's display and is then
      // shown.
      GameObject cloneObject = awards1LanHolder.transform.GetChild(0).gameObject;
      var cloneItem = cloneObject.GetComponent<AwardItem>();
      var aItem = awardList[awardIdx].gameObject.GetComponent<AwardItem>();
      cloneItem.SetInfo(aItem);
      cloneObject.SetActive(true);

      // Blinks the result tile 3 times at 0.2 s, or 9 times at 0.1 s for an important prize; each
      // blink ends with the tile visible.
      var slnn = 3;
      delay = 0.2f;
      if (awardIDImportantList.Contains(awardList[awardIdx].ID))
      {
        slnn = 9;
        delay = 0.1f;
      }

      for (int i = 0; i < slnn; i++)
      {
        yield return new WaitForSeconds(delay);
        cloneItem.IsActive = false;

        yield return new WaitForSeconds(delay);
        cloneItem.IsActive = true;
      }

      ActiveButton(true);
    }

    private IEnumerator Quay10Lan(List<string> idList)
    {
      // Plays the results one after another, waiting for each to finish; idList is read at indexes
      // 0 to 9.
      for (int i = 0; i < 10; i++)
      {
        yield return StartCoroutine(ShowResultFast(idList[i], i));
      }

      ActiveButton(true);
    }

    private IEnumerator ShowResultFast(string id, int idx)
    {
      int resultIdx = awardIDList.IndexOf(id);

      // Uses the same step count as ShowResultSlow, but with one lap and a fixed 0.01 s step. For
      // example, awardIdx 5 and result 9 give 16 + 4 = 20 steps.
      int count = 16;

      if (awardIdx >= resultIdx)
      {
        count += resultIdx - awardIdx + 16;
      }
      else
      {
        count += resultIdx - awardIdx;
      }

      float delay = 0.01f;
      for (int i = 0; i < count; i++)
      {

        awardList[awardIdx].IsActive = false;
        awardIdx++;
        if (awardIdx > 15) awardIdx = 0;
        awardList[awardIdx].IsActive = true;

        yield return new WaitForSeconds(delay);
      }

      // The idx-th tile of the ten-result holder shows the idx-th prize of the batch.
      GameObject cloneObject = awards10LanHolder.transform.GetChild(idx).gameObject;
      var cloneItem = cloneObject.GetComponent<AwardItem>();
      var aItem = awardList[awardIdx].gameObject.GetComponent<AwardItem>();
      cloneItem.SetInfo(aItem);
      cloneObject.SetActive(true);

      var slnn = 3;
      delay = 0.2f;
      if (awardIDImportantList.Contains(awardList[awardIdx].ID))
      {
        slnn = 9;
        delay = 0.1f;
      }

      for (int i = 0; i < slnn; i++)
      {
        yield return new WaitForSeconds(delay);
        cloneItem.IsActive = false;

        yield return new WaitForSeconds(delay);
        cloneItem.IsActive = true;
      }
    }

    #endregion


    #region Helper

    IEnumerator GetIcon(string iconUrl, int configListIdx, int awardListIdx)
    {
      WWW www = new WWW(iconUrl);
      yield return www;
      awardConfigList[configListIdx].AwardList[awardListIdx].icon = www.texture;
      awardConfigList[configListIdx].AwardList[awardListIdx].isLoadIconDone = true;
    }

    IEnumerator GetIconInActive(string iconUrl, int configListIdx, int awardListIdx)
    {
      // Inserts "_inactive" before the last four characters, so "icon.png" becomes
      // "icon_inactive.png"; the URL is expected to end in a four-character extension.
      iconUrl = iconUrl.Insert(iconUrl.Length - 4, "_inactive");

      WWW www = new WWW(iconUrl);
      yield return www;
      awardConfigList[configListIdx].AwardList[awardListIdx].icon_inactive = www.texture;
      awardConfigList[configListIdx].AwardList[awardListIdx].isLoadIconInactiveDone = true;
    }

    /// <summary>
    /// Polls once per frame until both icons of this prize have finished downloading, then copies
    /// the title, both icons and the ID into the slot.
    /// </summary>
    IEnumerator LoadAwardItem(int awardListIdx, int configAwardListIdx, int configIdx)
    {
      var aConfig = awardConfigList[configIdx];
      while (!aConfig.AwardList[configAwardListIdx].isLoadIconDone || !aConfig.AwardList[configAwardListIdx].isLoadIconInactiveDone)
      {
        yield return null;
      }

      awardList[awardListIdx].SetInfo(aConfig.AwardList[configAwardListIdx].title, aConfig.AwardList[configAwardListIdx].icon, aConfig.AwardList[configAwardListIdx].icon_inactive, aConfig.AwardList[configAwardListIdx].itemID);
    }

    /// <summary>
    /// Locks or unlocks both roll buttons and both currency buttons together; including the
    /// currency buttons keeps LoadConfig from reassigning slot prizes during a spin.
    /// </summary>
    private void ActiveButton(bool isActive)
    {
      btnQuay1Lan.interactable = isActive;
      btnQuay10Lan.interactable = isActive;
      btnKraoSelect.interactable = isActive;
      btnSilingSelect.interactable = isActive;

    }

    #endregion
  }

}
