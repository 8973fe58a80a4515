/*
 * Runs a bet-picking popup in which a slider indexes into a copied list of stake values. The
 * chosen index and value are mirrored into public fields and shown as text plus a tiered sprite.
 * Show or ShowMax must run first: they copy the list, set MaxIndex and the slider range, rewire
 * the submit button and grow the panel's first child from zero scale. Submitting, or clicking
 * outside that child, starts a shrink that deactivates the panel after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class BetManager : MonoBehaviour
    {
        public Image imgCash;
        public Text txtCash;
        public Slider sldCash;

        public Button btnSubmit;

        public GameObject panelContent;

        public List<double> _baseValue;

        public int SelectedIndex;
        public double SelectedValue;
        /// <summary>
        /// Last valid index into _baseValue; it matches the slider's maxValue.
        /// </summary>
        public int MaxIndex;



        public void Slider_OnValueChange()
        {
            // Relies on the slider holding whole numbers, so its text parses as an int that
            // indexes _baseValue.
            int index = int.Parse(this.sldCash.value.ToString());
            this.txtCash.text = Commons.GetFriendlyNumber(this._baseValue[index]);

            this.SelectedIndex = index;
            this.SelectedValue = this._baseValue[index];

            // Splits the index range into about five sprite tiers; for example, MaxIndex 9 gives
            // 10/5 = 2 indices per tier.
            decimal k = System.Math.Round((decimal)(this.MaxIndex + 1) / 5, 0);

            // With fewer than three values the quotient rounds to 0, which would make the division
            // below divide by zero.
            if (k == 0)
                k = 1;

            // The +0.1 pushes exact halves upward past decimal banker's rounding. With k = 2,
            // index 0 gives 0.5 + 0.1, which rounds to 1, and index 3 gives 2.1, which rounds to
            // 2.
            k = System.Math.Round((decimal)(this.SelectedIndex + 1) / k + (decimal)0.1);

            this.imgCash.sprite = Resources.Load<Sprite>("Sprites/Effect/gameplay-xdia-k" + k);

        }

        public void Close_OnClick()
        {
            RectTransform boundsRect = this.panelContent.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 mouse = Input.mousePosition;

            Vector3[] corners = new Vector3[4];
            boundsRect.GetWorldCorners(corners);

            // corners[0] is bottom-left and corners[2] is top-right, so only a click outside the
            // content rect closes the popup.
            if (mouse.x < corners[0].x || mouse.x > corners[2].x || mouse.y < corners[0].y || mouse.y > corners[2].y)
            {
                this.StartCoroutine(this.hide());
            }
        }

        public void Increase_OnClick()
        {
            // Keeps the step buttons within 0..MaxIndex.
            if (this.SelectedIndex == this.MaxIndex)
                return;

            this.sldCash.value += 1;
        }

        public void Decrease_OnClick()
        {
            if (this.SelectedIndex == 0)
                return;

            this.sldCash.value -= 1;
        }


        public void Show(List<double> baseValue, UnityEngine.Events.UnityAction submitEvent)
        {
            this.panelContent.SetActive(true);

            this._baseValue = new List<double>(baseValue);
            this.SelectedIndex = 0;
            this.SelectedValue = this._baseValue[0];
            this.MaxIndex = this._baseValue.Count - 1;

            this.sldCash.minValue = 0;
            this.sldCash.maxValue = this._baseValue.Count - 1;

            // The text is written directly only when the slider is already at 0; otherwise only
            // the slider value is reset, and imgCash is not touched in either branch.
            if (this.sldCash.value == 0)
                this.txtCash.text = Commons.GetFriendlyNumber(this._baseValue[0]);
            else
                this.sldCash.value = 0;

            this.panelContent.transform.GetChild(0).localScale = Vector3.zero;

            this.transform.SetAsLastSibling();
            this.StartCoroutine(Commons.MoveObjectToPos(this.panelContent.transform.GetChild(0).gameObject, this.panelContent.transform.GetChild(0).position, Vector3.one, 0.3f));

            // Clearing first stops callbacks from earlier Show calls piling up; submitEvent is
            // added before Hide, so it runs first.
            this.btnSubmit.onClick.RemoveAllListeners();
            if (submitEvent != null)
                this.btnSubmit.onClick.AddListener(submitEvent);

            this.btnSubmit.onClick.AddListener(this.Hide);
        }

        public void ShowMax(List<double> baseValue, UnityEngine.Events.UnityAction submitEvent)
        {
            this.panelContent.SetActive(true);

            this._baseValue = new List<double>(baseValue);
            this.SelectedIndex = 0;
            this.SelectedValue = this._baseValue[0];
            this.MaxIndex = this._baseValue.Count - 1;
            
            this.sldCash.minValue = 0;
            this.sldCash.maxValue = this._baseValue.Count - 1;
            this.sldCash.value = this.sldCash.maxValue;

            // Called explicitly so the fields, text and sprite reflect the maximum value.
            this.Slider_OnValueChange();

            this.panelContent.transform.GetChild(0).localScale = Vector3.zero;

            this.transform.SetAsLastSibling();
            this.StartCoroutine(Commons.MoveObjectToPos(this.panelContent.transform.GetChild(0).gameObject, this.panelContent.transform.GetChild(0).position, Vector3.one, 0.3f));

            this.btnSubmit.onClick.RemoveAllListeners();
            if (submitEvent != null)
                this.btnSubmit.onClick.AddListener(submitEvent);

            this.btnSubmit.onClick.AddListener(this.Hide);
        }

        public void Hide()
        {
            this.StartCoroutine(this.hide());    
        }

        IEnumerator hide()
        {
            this.panelContent.transform.localScale = Vector3.one;
            this.StartCoroutine(Commons.MoveObjectToPos(this.panelContent.transform.GetChild(0).gameObject, this.panelContent.transform.GetChild(0).position, Vector3.zero, 0.3f, scaleOnly: true));

            // Waits slightly longer than the 0.3-second shrink before deactivating the panel.
            yield return new WaitForSeconds(0.4f);

            this.panelContent.SetActive(false);
        }
    }
}
