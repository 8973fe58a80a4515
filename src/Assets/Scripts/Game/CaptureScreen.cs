/*
 * Takes a screenshot and shows it in a popup panel, from which the player can save it, share it to
 * Facebook, or send it with a typed message as an error report. Show starts Capture, which stores
 * the PNG bytes in screenShot; every later action reads screenShot and filename, so Capture must
 * finish first. The panel's child 0 is the preview window and child 1 the confirmation dialog.
 * Share and Error set actionType and open child 1, and ConfirmOk_OnClick branches on that value.
 * Hide closes both and clears filename, so the next save gets a fresh timestamped name.
 */
using System;
using System.Collections;
using System.IO;
using Facebook.Unity;
using Scripts.Network;
using Sfs2X;
using UnityEngine;
using UnityEngine.UI;
using Syrevia.Utility;
using System.Collections.Generic;

namespace Syrevia
{
    public class CaptureScreen : MonoBehaviour
    {
        public GameObject capturePanel;

        /// <summary>
        /// Empty means SaveFile builds a name from the current time; Hide resets it to empty.
        /// </summary>
        public string filename;
        public byte[] screenShot;

        public Image imgScreen;

        public InputField txtInput;

        public Text confirmText;

        /// <summary>
        /// 1 means share to Facebook and 2 means error report; it is set before the confirm dialog
        /// opens.
        /// </summary>
        int actionType;

        /// <summary>
        /// The previous capture's texture, destroyed when a new capture replaces it so textures
        /// don't pile up.
        /// </summary>
        Texture2D snapTexture;

        /// <summary>
        /// Writes the file at once, then shows the returned path and closes the panel.
        /// </summary>
        public void Save_OnClick()
        {
            string path = this.SaveFile();

			Vector3 pos = new Vector3(0, 4);
			this.StartCoroutine(Commons.ShowMessage("Lưu ảnh tại " + path, pos, 2));

			this.StartCoroutine(this.Hide());
        }

        public void Share_OnClick()
        {
            actionType = 1;
            confirmText.text = "Bạn có chắc chắn muốn share facebook không?";
            this.ConfirmShow();
            
        }

        public void Error_OnClick()
        {
            actionType = 2;
            confirmText.text = "Bạn có chắc chắn muốn báo lỗi không?";
            this.ConfirmShow();
        }

        public void Close_OnClick()
        {
            this.StartCoroutine(this.Hide());
        }

        /// <summary>
        /// The confirm dialog closes in both branches. For sharing, Facebook is initialised if
        /// needed and InitCallback continues from there. Publish permission is requested when it is
        /// missing or when the user is logged out, and AuthCallback posts afterwards; only a
        /// session that already holds the permission posts at once.
        /// </summary>
        public void ConfirmOk_OnClick()
        {
            this.StartCoroutine(this.ConfirmHide());
            if (actionType == 1)
            {
                if (!FB.IsInitialized)
                    FB.Init(InitCallback, OnHideUnity);
                else
                {
                    FB.ActivateApp();
                    if (FB.IsLoggedIn)
                    {
                        var perms = new List<string>(AccessToken.CurrentAccessToken.Permissions);
                        if (!perms.Contains("publish_actions"))
                        {
                            FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, AuthCallback);
                            return;
                        }
                        ShareFB();
                    }
                    else
                    {
                        FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, AuthCallback);
                    }

                }
            }
            else if (actionType == 2)
            {
                var sfs = ConnectionManager.Connection;
                // The report goes as a form post with the user's UserID variable, the screenshot
                // as Base64 and the typed message; the panel closes without waiting for the reply.
                var url = Config.SFS_DEFAULT_HOST + ":8080/zenriro.vn/rest/action/error_report";
                var sendForm = new WWWForm();
                sendForm.AddField("user_id", sfs.MySelf.GetVariable("UserID").GetStringValue());
                string base64 = Convert.ToBase64String(this.screenShot);
                sendForm.AddField("image_bytes",base64);
                sendForm.AddField("message",this.txtInput.text);
                var www = new WWW(url, sendForm);

                this.StartCoroutine(WaitForErrorReportRequest(www));
                this.StartCoroutine(this.Hide());

            }
            
        }

        public void ConfirmCancel_OnClick()
        {
            this.StartCoroutine(this.ConfirmHide());
        }

        public void Show()
        {
            this.StartCoroutine(this.Capture());
        }

        /// <summary>
        /// Closes only when the pointer lies outside the preview window. GetWorldCorners puts the
        /// bottom-left corner at index 0 and the top-right at index 2, and these two bound the
        /// check.
        /// </summary>
        public void Close()
        {
            RectTransform boundsRect = this.capturePanel.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 mouse = Input.mousePosition;

            Vector3[] corners = new Vector3[4];
            boundsRect.GetWorldCorners(corners);

            if (mouse.x < corners[0].x || mouse.x > corners[2].x || mouse.y < corners[0].y || mouse.y > corners[2].y)
            {
                this.StartCoroutine(this.Hide());
            }
        }

        /// <summary>
        /// Every platform branch uses the MyPictures folder. When that folder does not exist,
        /// persistentDataPath is used instead. The file is written there and the result of
        /// Commons.movePhotoToAlbum for that path is returned.
        /// </summary>
        string SaveFile()
        {
            if (this.filename.Length == 0)
                this.filename = string.Format("ScreenShot_{0}.png", DateTime.Now.ToString("yyyyMMddHHmmss"));
            
            string folderPath = "";
			if (Application.platform == RuntimePlatform.Android)
			{
				folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"/";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"/";
			}
			else
			{
				folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"/";
			}

            if (!Directory.Exists(folderPath))
            {
                folderPath = Application.persistentDataPath + @"/";
            }

             folderPath = folderPath + this.filename;
            File.WriteAllBytes(folderPath, this.screenShot);


            return Commons.movePhotoToAlbum(folderPath);

		}

       
        /// <summary>
        /// Waiting for the end of the frame lets ReadPixels copy a fully rendered frame. Captures
        /// wider than 1024 or taller than 768 are rescaled to 1024 wide, keeping the aspect ratio,
        /// e.g. 1920x1080 becomes 1024x576 (1024/1920*1080).
        /// </summary>
        IEnumerator Capture()
        {

            yield return new WaitForEndOfFrame();
            Texture2D snap = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            snap.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            if (snap.width > 1024 || snap.height > 768)
            {
                TextureScale.Bilinear(snap, 1024, (int)((1024f / Screen.width) * Screen.height));
            }

            // Uploads the pixel changes to the GPU so the sprite shows them.
            snap.Apply();

            this.screenShot = snap.EncodeToPNG();

            var sprite = Sprite.Create(snap, new Rect(0, 0, snap.width, snap.height), new Vector2(0.5f, 0.5f));

            if (snapTexture != null)
                Destroy(snapTexture);
            snapTexture = snap;

            this.imgScreen.sprite =sprite;

            yield return new WaitForSeconds(0.1f);

            this.capturePanel.SetActive(true);

            // The preview starts at zero scale and animates to full size over 0.3 s;
            // SetAsLastSibling draws this object above its siblings.
            this.capturePanel.transform.GetChild(0).localScale = Vector3.zero;

            this.transform.SetAsLastSibling();
            this.StartCoroutine(Commons.MoveObjectToPos(this.capturePanel.transform.GetChild(0).gameObject, this.capturePanel.transform.GetChild(0).position, Vector3.one, 0.3f));
        }  

        /// <summary>
        /// Hides the confirm dialog and shrinks the preview over 0.3 s, then waits 0.4 s so the
        /// animation ends before the panel is deactivated.
        /// </summary>
        IEnumerator Hide()
        {
            this.capturePanel.transform.GetChild(1).gameObject.SetActive(false);

            this.capturePanel.transform.localScale = Vector3.one;
            this.StartCoroutine(Commons.MoveObjectToPos(this.capturePanel.transform.GetChild(0).gameObject, this.capturePanel.transform.GetChild(0).position, Vector3.zero, 0.3f, scaleOnly: true));

            yield return new WaitForSeconds(0.4f);

            this.capturePanel.SetActive(false);
            this.filename = string.Empty;
        }

        void ConfirmShow()
        {
            this.capturePanel.transform.GetChild(1).gameObject.SetActive(true);

            this.capturePanel.transform.GetChild(1).localScale = Vector3.zero;
            this.StartCoroutine(Commons.MoveObjectToPos(this.capturePanel.transform.GetChild(1).gameObject, this.capturePanel.transform.GetChild(1).position, Vector3.one, 0.3f));
        }

        /// <summary>
        /// The 0.4 s wait outlasts the 0.3 s shrink, so the dialog is deactivated only after it has
        /// closed.
        /// </summary>
        IEnumerator ConfirmHide()
        {
            this.StartCoroutine(Commons.MoveObjectToPos(this.capturePanel.transform.GetChild(1).gameObject, this.capturePanel.transform.GetChild(1).position, Vector3.zero, 0.3f, scaleOnly: true));

            yield return new WaitForSeconds(0.4f);

            this.capturePanel.transform.GetChild(1).gameObject.SetActive(false);
        }


        /// <summary>
        /// Posts the PNG bytes under filename, with the typed text as the caption, to the me/photos
        /// endpoint; callBackPostPhoto handles the result.
        /// </summary>
        void ShareFB()
        {
            WWWForm wwwForm = new WWWForm();

            wwwForm.AddBinaryData("image", this.screenShot, this.filename);
            wwwForm.AddField("name", this.txtInput.text);
            FB.API("me/photos", HttpMethod.POST, callBackPostPhoto, wwwForm);
        }


        /// <summary>
        /// On success the screenshot is also saved locally and its path is shown; on failure only
        /// an error message appears.
        /// </summary>
        IEnumerator WaitForErrorReportRequest(WWW www)
        {
            yield return www;

            var pos = new Vector3(0, 4f);

            if (www.error == null)
            {
                string path = this.SaveFile();
				this.StartCoroutine(Commons.ShowMessage("Lưu ảnh tại " + path, pos, 2));
            }
            else
            {
                this.StartCoroutine(Commons.ShowMessage("Gửi báo lỗi không thành công", pos, 2));
            }

            www.Dispose();
        }

        void InitCallback()
		{
			if (FB.IsInitialized)
			{			
				FB.ActivateApp();
				if (!FB.IsLoggedIn)
				{
					FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, this.AuthCallback);
				}
                else
                {
                    ShareFB();
                }
				
			}
		}

		/// <summary>
		/// Pauses game time while Facebook's UI covers the game and resumes it when the game is
		/// shown again.
		/// </summary>
		void OnHideUnity(bool isGameShown)
		{
			if (!isGameShown)
				Time.timeScale = 0;
			else
				Time.timeScale = 1;
		}

		/// <summary>
		/// Posts only if the user is logged in afterwards; a cancelled or failed login does
		/// nothing.
		/// </summary>
		void AuthCallback(ILoginResult result)
		{
			if (FB.IsLoggedIn)
			{
                
				ShareFB();
			}
		}


        /// <summary>
        /// The panel closes in either case; a successful post also saves the image locally.
        /// </summary>
        private void callBackPostPhoto(IResult result)
        {
			this.StartCoroutine(this.Hide());
            Vector3 pos = new Vector3(0, 4f);
            if (!string.IsNullOrEmpty(result.Error))
            {
				this.StartCoroutine(Commons.ShowMessage("Không thể chia sẻ lên facebook!", pos, 2));
                Debug.Log(result.ToString());
            }
            else
            {
                string path = this.SaveFile();
                this.StartCoroutine(Commons.ShowMessage("Lưu ảnh tại " + path, pos, 2));
            }
        }

        /// <summary>
        /// Copies each logo pixel with alpha above zero onto the background. The logo sits 50 px in
        /// from the right edge and 50 px up from the bottom, e.g. a 200-wide logo on a 1024-wide
        /// background starts at x = 774. The background is changed in place and returned.
        /// </summary>
        public static Texture2D CombineTexture(Texture2D background, Texture2D TodrawLogo)
		{
			int paddingOffset = 50;
			int TodrawLogoX = TodrawLogo.width;
			int TodrawLogoY = TodrawLogo.height;
			int backgroundWidth = background.width;
			for (int i = 0; i < TodrawLogoY; i++)
			{
				for (int j = 0; j < TodrawLogoX; j++)
				{
					if (TodrawLogo.GetPixel(j, i).a > 0)
						background.SetPixel(backgroundWidth - paddingOffset - TodrawLogoX + j, i + paddingOffset, TodrawLogo.GetPixel(j, i));
				}
			}
			background.Apply();
			return background;
		}



    }
}
