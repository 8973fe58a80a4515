/*
 * Shows a full-screen spinner built from a prefab on first use. Start brings the canvas to the
 * front, shows the overlay and starts a coroutine that spins the image every frame. Stop ends that
 * coroutine and hides the overlay; the static coroutine handle keeps a second Start from running
 * two spinners at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia
{
	public class Waiting : MonoBehaviour
	{
		private static Waiting m_Instance = null;
		
		private static Waiting Instance{
			get{
				if (m_Instance == null)
				{
					Canvas waitingCanvas = Instantiate(Resources.Load<Canvas>("Prefaps/GameEffect/WaitingCanvas"));
					waitingCanvas.name = "WaitingCanvas";
					// The Waiting component and its Image sit two levels below the canvas, and the
					// level in between is what gets shown and hidden.
					m_Instance = waitingCanvas.transform.GetChild(0).GetChild(0).GetComponent<Waiting>();
					sprite = m_Instance.gameObject.GetComponent<Image>();
				}
				return m_Instance;
			}
		}
		
		private static Image sprite;
		private static Coroutine cWaiting;
		
		public static void Start()
		{
			Instance.startWaiting();
		}
		
		public static void Stop()
		{
			Instance.stopWaiting();
		}
		
		private void stopWaiting()
		{
			if (cWaiting != null)
			{
				StopCoroutine(cWaiting);
			}
			transform.parent.gameObject.SetActive(false);
		}
		
		private void startWaiting()
		{
			this.gameObject.transform.parent.parent.SetAsLastSibling(); //add Waiting Canvas to last Child. 
			if (cWaiting != null)
			{
				StopCoroutine(cWaiting);
			}
			transform.parent.gameObject.SetActive(true);
			cWaiting = StartCoroutine(waiting());
		}
		
		private IEnumerator waiting()
		{
			while (true) 
			{
				// Turns the image 10 degrees clockwise each frame, so the speed follows the frame
				// rate: at 60 frames a second that is 600 degrees a second.
				sprite.GetComponent<Transform>().Rotate(0f, 0f, -10f);
				yield return null;
			}
		}
	}
}
