/*
 * A settings dialog whose sound toggle is stored in PlayerPrefs under one key, with 1 for on and 0
 * for off, and on by default. A change mutes or unmutes every non-null AudioSource that other code
 * puts in the static audioSourceList. Show syncs the toggle with the stored value, brings the
 * dialog to the front and activates its first child, and Close_OnClick hides that child.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
    public class SettingDialog : MonoBehaviour
    {
        private const string SOUND_KEY = "SoundOn";

        public Toggle tglSound;
        public Image background;

        public static List<AudioSource> audioSourceList { get; set; }

        public static bool IsSoundOn
        {
            get { return PlayerPrefs.GetInt(SOUND_KEY, 1) == 1; }
        }

        public static SettingDialog Instance()
        {
            return FindObjectOfType<SettingDialog>();
        }

        public ModelStyle Style
        {
            set
            {
                float a = background.color.a;
                // Keeps the current alpha and switches only the colour: grey for MAU_XAM, black
                // for any other style.
                background.color = value == ModelStyle.MAU_XAM ? new Color(0.5f, 0.5f, 0.5f, a) : new Color(0f, 0f, 0f, a);
            }
        }

        void Start()
        {
            // The toggle is set before the listener is added, so the first sync does not write the
            // preference. In Show the listener is already attached, so a changed value is written
            // back.
            tglSound.isOn = IsSoundOn;
            tglSound.onValueChanged.AddListener(Sound_OnValueChanged);
        }

        public void Show()
        {
            tglSound.isOn = IsSoundOn;
            transform.SetAsLastSibling();
            transform.GetChild(0).gameObject.SetActive(true);
        }

        public void Close_OnClick()
        {
            transform.GetChild(0).gameObject.SetActive(false);
        }

        public void Sound_OnValueChanged(bool isOn)
        {
            PlayerPrefs.SetInt(SOUND_KEY, isOn ? 1 : 0);
            // The preference is saved even when no audio sources are registered yet.
            if (audioSourceList == null)
            {
                return;
            }
            foreach (AudioSource audioSource in audioSourceList)
            {
                if (audioSource != null)
                {
                    audioSource.mute = !isOn;
                }
            }
        }
    }
}
