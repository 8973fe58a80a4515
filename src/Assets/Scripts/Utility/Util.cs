/*
 * Static helpers for the game client: an MD5 hex digest, mapping SmartFox zone names to scenes and
 * display names, loading avatar sprites, bounded random integers, and totals and maxima of
 * per-zone play counts kept in GameUserData. Zone names are the shared key: LoadTableGame and the
 * counters compare them with Config constants, while GetGameName matches literal zone strings.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using Syrevia.Utility;
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Syrevia.Utility
{
	public class Util : MonoBehaviour
	{
		/// <summary>
		/// Returns 32 uppercase hex characters. Encoding.ASCII turns any non-ASCII character into
		/// '?' before hashing.
		/// </summary>
		public static string CalculateMD5Hash(string input)
		{
			MD5 md5 = MD5.Create();
			byte[] inputBytes = Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);
			
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// An unknown zone name loads no scene.
		/// </summary>
		public static void LoadTableGame(string zone_name)
		{
			if (zone_name == Config.SFS_ZONE_XOC_DIA)
			{
				AutoFade.LoadLevel("XocDia Game");
			}
			else if (zone_name == Config.SFS_ZONE_XOC_DIA_NEW)
			{
				AutoFade.LoadLevel("XocDiaNew Game");
			}
			else if (zone_name == Config.SFS_ZONE_TA_LA)
			{
				AutoFade.LoadLevel("TaLa Game");
			}
			else if (zone_name == Config.SFS_ZONE_BA_CAY)
			{
				AutoFade.LoadLevel("BaCay Game");
			}
			else if (zone_name == Config.SFS_ZONE_CHAN)
			{
				AutoFade.LoadLevel("Chan Game");
			}
			else if (zone_name == Config.SFS_ZONE_SAM_LOC)
			{
				AutoFade.LoadLevel("SamLoc Game");
			}
			else if (zone_name == Config.SFS_ZONE_TLMN)
			{
				AutoFade.LoadLevel("TLMN Game");
			}
			else if (zone_name == Config.SFS_ZONE_MAU_BINH)
			{
				AutoFade.LoadLevel("MauBinh Game");
			}
			else if (zone_name == Config.SFS_ZONE_LIENG)
			{
				AutoFade.LoadLevel("Lieng Game");
			}
			else if (zone_name == Config.SFS_ZONE_XI_TO)
			{
				AutoFade.LoadLevel("XiTo Game");
			}
			else if (zone_name == Config.SFS_ZONE_POKER)
			{
				AutoFade.LoadLevel("Poker Game");
			}
			else if (zone_name == Config.SFS_ZONE_CO_TUONG)
			{
				AutoFade.LoadLevel("CoTuong Game");
			}
			else if (zone_name == Config.SFS_ZONE_CO_UP)
			{
				AutoFade.LoadLevel("CoUp Game");
			}
			else if (zone_name == Config.SFS_ZONE_TAI_XIU)
			{
				AutoFade.LoadLevel("TaiXiu Game");
			}
		}

		/// <summary>
		/// Both XocDia zones share one display name; an unmatched zone returns an empty string.
		/// </summary>
		public static string GetGameName(string zone_name)
		{
			string game_name = string.Empty;
			switch (zone_name)
			{
				case "Syrevia_XocDia":
				case "Syrevia_XocDiaNew":
					game_name = "Xóc đĩa";
					break;
				case "Syrevia_Lieng":
					game_name = "Liêng";
					break;
				case "Syrevia_TaLa":
					game_name = "Phỏm";
					break;
				case "Syrevia_SamLoc":
					game_name = "Sâm lốc";
					break;
				case "Syrevia_TLMN":
					game_name = "Tiến lên miền nam";
					break;
				case "Syrevia_BaCay":
					game_name = "Ba cây";
					break;
				case "Syrevia_XiTo":
					game_name = "Xì tố";
					break;
				case "Syrevia_Chan":
					game_name = "Chắn";
					break;
				case "Syrevia_MauBinh":
					game_name = "Mậu binh";
					break;
				case "Syrevia_CoTuong":
					game_name = "Cờ tướng";
					break;
				case "Syrevia_CoUp":
					game_name = "Cờ úp";
					break;
				case "Syrevia_Poker":
					game_name = "Poker";
					break;
				case "Syrevia_TaiXiu":
					game_name = "Tài xỉu";
					break;
			}
			return game_name;
		}
		
		/// <summary>
		/// Coroutine. An empty url clears the sprite, an http(s) url is downloaded into a texture,
		/// and any other value names a sprite under Sprites/Avatar. For example "avatar5" is used
		/// as is, while "5" gets the avatar prefix and also loads avatar5.
		/// </summary>
		public static IEnumerator LoadAvatar(Image imgAvatar, string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				imgAvatar.sprite = null;
				yield break;
			}
			
			if (url.ToLower().StartsWith("http"))
			{
				using (WWW www = new WWW(url))
				{
					yield return www;
					Texture2D texture = www.texture;
					// The sprite covers the whole texture, with its pivot at the bottom-left
					// corner.
					imgAvatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0,0));
				}
			}
			else if (url.ToLower().Contains("avatar"))
			{
				imgAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar/" + url);
			}
			else
			{
				imgAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar/avatar" + url);
			}
		}

		/// <summary>
		/// Created once and shared, so calls made close together don't reuse a time-based seed.
		/// </summary>
		private static System.Random rand;
		public static int randomInt(int min, int max)
		{
			if (rand == null)
			{
				rand = new System.Random();
			}
			// Both bounds are inclusive. For min 1 and max 6 the range is 6, Next(600) gives
			// 0..599, and mod 6 plus 1 gives 1..6. Because 600 is a multiple of 6, each result is
			// equally likely.
			int value = rand.Next((max - min + 1) * 100);
			value = value % (max - min + 1) + min;
			return value;
		}
		
		/// <summary>
		/// Sums the play counts stored under each listed zone name; a missing key counts as 0.
		/// </summary>
		public static int CountTotalGamePlayed()
		{
			int total = 0;
			
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XOC_DIA, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XOC_DIA_NEW, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_TA_LA, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_BA_CAY, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CHAN, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_SAM_LOC, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_TLMN, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_MAU_BINH, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_LIENG, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XI_TO, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_POKER, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CO_TUONG, 0);
			total += GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CO_UP, 0);

			return total;
		}
		
		/// <summary>
		/// Returns the largest stored count among the same zones, or 0 when every count is 0 or
		/// missing; each key is read twice.
		/// </summary>
		public static int CountMaxGamePlayed()
		{
			int max = 0;

			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XOC_DIA, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XOC_DIA, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XOC_DIA_NEW, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XOC_DIA_NEW, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_TA_LA, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_TA_LA, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_BA_CAY, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_BA_CAY, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CHAN, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CHAN, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_SAM_LOC, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_SAM_LOC, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_TLMN, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_TLMN, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_MAU_BINH, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_MAU_BINH, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_LIENG, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_LIENG, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XI_TO, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_XI_TO, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_POKER, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_POKER, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CO_TUONG, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CO_TUONG, 0);
			}
			if (max < GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CO_UP, 0))
			{
				max = GameUserData.GetInt(Syrevia.Utility.Config.SFS_ZONE_CO_UP, 0);
			}
			
			return max;
		}
	}
}
