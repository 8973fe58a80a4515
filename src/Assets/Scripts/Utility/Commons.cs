/*
 * Static helpers that the game scenes share: coroutines that glide or rescale an object and can
 * destroy it afterwards, short-lived texts spawned from Resources prefabs under the object tagged
 * MessageManager, a counting currency label, number and chip formatting, and one-shot sounds gated
 * by the sound setting. The IEnumerator helpers do nothing until a MonoBehaviour runs them with
 * StartCoroutine. The SoundPlay overloads that take an owner are the exception, because they start
 * their own coroutine on that owner. Both move helpers go through Move, which interpolates from
 * the object's current position and scale and then hands off to DestroyAfter.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
	public static class Commons
	{
		public static IEnumerator MoveObjectToPos(this GameObject obj, Vector3 pos, Vector3 scale, float timeDelay = 0.3f, bool scaleOnly = false, bool isDestroy = false, float timeDestroy = 0f)
		{
			return Move(obj, pos, false, scale, timeDelay, true, isDestroy, timeDestroy);
		}

		/// <summary>
		/// localPos is in the parent's space. With isScale false the scale is left as it is.
		/// </summary>
		public static IEnumerator MoveObjectToLocalPos(GameObject obj, Vector3 localPos, Vector3 scale, float timeDelay = 0.3f, bool isScale = true, bool isDestroy = false, float timeDestroy = 0f)
		{
			return Move(obj, localPos, true, scale, timeDelay, isScale, isDestroy, timeDestroy);
		}

		/// <summary>
		/// The start position and scale are captured once, so anything else moving the object
		/// during the move is overwritten every frame. The last lerp fraction stays below 1, which
		/// is why the loop is followed by an exact snap to the target.
		/// </summary>
		static IEnumerator Move(GameObject obj, Vector3 pos, bool isLocal, Vector3 scale, float timeDelay, bool isScale, bool isDestroy, float timeDestroy)
		{
			Transform trans = obj.transform;
			Vector3 startPos = isLocal ? trans.localPosition : trans.position;
			Vector3 startScale = trans.localScale;
			float time = 0f;
			// Example: with timeDelay 0.3 and 0.1 s frames, the fractions are about 0, 1/3 and
			// 2/3, then comes the snap. With timeDelay 0 the loop is skipped and the object snaps
			// at once, with no division by zero.
			while (time < timeDelay)
			{
				SetPos(trans, Vector3.Lerp(startPos, pos, time / timeDelay), isLocal);
				if (isScale)
				{
					trans.localScale = Vector3.Lerp(startScale, scale, time / timeDelay);
				}
				yield return null;
				// Unity's == reports a destroyed object as null, so a move whose object is
				// destroyed mid-way stops quietly.
				if (obj == null)
				{
					yield break;
				}
				time += Time.deltaTime;
			}
			SetPos(trans, pos, isLocal);
			if (isScale)
			{
				trans.localScale = scale;
			}
			// Unity runs a yielded IEnumerator as a nested coroutine, so the caller's coroutine
			// finishes only after any destroy delay.
			yield return DestroyAfter(obj, isDestroy, timeDestroy);
		}

		static void SetPos(Transform trans, Vector3 pos, bool isLocal)
		{
			if (isLocal)
			{
				trans.localPosition = pos;
			}
			else
			{
				trans.position = pos;
			}
		}

		static IEnumerator DestroyAfter(GameObject obj, bool isDestroy, float timeDestroy)
		{
			if (!isDestroy)
			{
				yield break;
			}
			// A zero delay skips the wait, and the object is destroyed in the same frame the move
			// ends.
			if (timeDestroy > 0)
			{
				yield return new WaitForSeconds(timeDestroy);
			}
			// The object may already have been destroyed elsewhere during the wait.
			if (obj != null)
			{
				UnityEngine.Object.Destroy(obj);
			}
		}

		public static IEnumerator TextFallDown(string msg, Vector3 pos, Vector3 scale, float timeDelay, bool scaleOnly = true, bool isDestroy = true, float timeDestroy = 0f)
		{
			// The text appears at three times the final scale and shrinks to scale without
			// changing position. With the defaults it is destroyed as soon as it finishes.
			GameObject g = SpawnText("Prefaps/GameEffect/WonCash", msg, pos, scale * 3);
			yield return MoveObjectToPos(g, pos, scale, timeDelay, scaleOnly, isDestroy, timeDestroy);
		}

		public static IEnumerator TextPopUp(string msg, Vector3 pos, Vector3 scale, float timeDelay, bool scaleOnly = true, bool isDestroy = true, float timeDestroy = 1f)
		{
			// The text grows from zero to scale in place and stays for timeDestroy seconds, 1 by
			// default, before it is destroyed.
			GameObject g = SpawnText("Prefaps/GameEffect/WonCash", msg, pos, Vector3.zero);
			yield return MoveObjectToPos(g, pos, scale, timeDelay, scaleOnly, isDestroy, timeDestroy);
		}

		public static IEnumerator ShowMessage(string msg, Vector3 pos = default(Vector3), float time = 3f)
		{
			return ShowText("Prefaps/GameEffect/RunningMessage", msg, pos, time);
		}

		public static IEnumerator ShowChat(string msg, GameObject seat, float time = 2f)
		{
			RectTransform rect = seat.GetComponent<RectTransform>();
			// A UI seat uses the centre of its rect. Any other object uses its transform position.
			return ShowText("Prefaps/GameEffect/ChatBubble", msg, rect != null ? CenterPosOfRectTransform(rect) : seat.transform.position, time);
		}

		static IEnumerator ShowText(string prefab, string msg, Vector3 pos, float time)
		{
			GameObject g = SpawnText(prefab, msg, pos, Vector3.one);
			yield return new WaitForSeconds(time);
			// The text may have been destroyed elsewhere during the wait.
			if (g != null)
			{
				UnityEngine.Object.Destroy(g);
			}
		}

		// A text prefab shown under the MessageManager at a world position.
		static GameObject SpawnText(string prefab, string msg, Vector3 pos, Vector3 scale)
		{
			GameObject g = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab));
			g.GetComponent<Text>().text = msg;
			// Without a MessageManager the text stays at the scene root.
			GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
			if (messageManager != null)
			{
				g.transform.SetParent(messageManager.transform);
			}
			g.transform.position = pos;
			// localScale is set after parenting, so it is relative to the MessageManager's scale.
			// The world position set just before holds either way.
			g.transform.localScale = scale;
			return g;
		}

		public static IEnumerator CurrencyChange(Text txt, double from, double to, float time = 1f, bool isFormat = true)
		{
			float elapsed = 0f;
			while (elapsed < time)
			{
				// Each frame shows from plus the elapsed share of the difference. Example: 1000 to
				// 2000 over 1 s shows about 1500 at 0.5 s. A time of 0 skips straight to the exact
				// final value.
				txt.text = FormatCash(from + (to - from) * (elapsed / time), isFormat);
				yield return null;
				elapsed += Time.deltaTime;
			}
			txt.text = FormatCash(to, isFormat);
		}

		static string FormatCash(double value, bool isFormat)
		{
			// N0 groups digits by the current culture and shows no decimals. Math.Round rounds
			// halves to even, so 2.5 shows "2".
			return isFormat ? string.Format("{0:N0}", value) : Math.Round(value).ToString();
		}

		public static string GetFriendlyNumber(double number)
		{
			// The unit is chosen from the absolute value, so the sign is kept: -1500 gives
			// "-1.5K". Rounding to two decimals happens after the unit is chosen, so 1250000 gives
			// "1.25M" and 999999 gives "1000K".
			double abs = Math.Abs(number);
			if (abs >= 1000000000)
			{
				return (number / 1000000000).ToString("0.##", CultureInfo.InvariantCulture) + "B";
			}
			if (abs >= 1000000)
			{
				return (number / 1000000).ToString("0.##", CultureInfo.InvariantCulture) + "M";
			}
			if (abs >= 1000)
			{
				return (number / 1000).ToString("0.##", CultureInfo.InvariantCulture) + "K";
			}
			return number.ToString("0.##", CultureInfo.InvariantCulture);
		}

		// The chips beside a bet: the more times the table's stake, the higher the stack.
		public static Sprite GetCoinSprite(double betMultiple)
		{
			// Lower bounds are inclusive: 1.9 gives chip1, 2 gives chip2, 10 gives chip4, and 20
			// or more gives chip5.
			int level = betMultiple < 2 ? 1 : betMultiple < 5 ? 2 : betMultiple < 10 ? 3 : betMultiple < 20 ? 4 : 5;
			return Resources.Load<Sprite>("Sprites/Coins/chip" + level);
		}

		public static bool IsEmail(string email)
		{
			return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		public static Vector3 CenterPosOfRectTransform(RectTransform rect)
		{
			Vector3[] corners = new Vector3[4];
			rect.GetWorldCorners(corners);
			// Corners 0 and 2 are opposite ends of a diagonal, so their midpoint is the
			// world-space centre even for a rotated rect.
			return (corners[0] + corners[2]) / 2f;
		}

		public static void TimerCountDown(Image img, float total, float remain)
		{
			// Example: a total of 10 with 4 remaining fills 0.4. A remainder above the total
			// clamps to 1, and a total of 0 or less gives an empty fill.
			img.fillAmount = total > 0 ? Mathf.Clamp01(remain / total) : 0f;
		}

		public static void SoundPlay(string clip, AudioSource audioSource)
		{
			// Nothing plays when there is no source or when the sound setting is off.
			if (audioSource == null || !SettingDialog.IsSoundOn)
			{
				return;
			}
			audioSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + clip));
		}

		public static void SoundPlay(MonoBehaviour owner, string clip, AudioSource audioSource)
		{
			SoundPlay(owner, new[] { clip }, audioSource);
		}

		// The clips one after another, on the coroutines of the script that asks.
		public static void SoundPlay(MonoBehaviour owner, string[] clips, AudioSource audioSource)
		{
			owner.StartCoroutine(SoundPlayInTurn(clips, audioSource));
		}

		static IEnumerator SoundPlayInTurn(string[] clips, AudioSource audioSource)
		{
			foreach (string clip in clips)
			{
				SoundPlay(clip, audioSource);
				// Waits for the clip's full length before the next clip even when the sound is
				// off, so the sequence keeps the same timing.
				yield return new WaitForSeconds(Resources.Load<AudioClip>("Sounds/" + clip).length);
			}
		}

		public static void Vibrate()
		{
			Handheld.Vibrate();
		}

		public static string movePhotoToAlbum(string path)
		{
			return path;
		}
	}
}
