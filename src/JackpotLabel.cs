/*
 * Fills the attached Text with the server's jackpot text each time the object is enabled, or with
 * empty text when that value is null.
 */
using Calvovo.Managers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class JackpotLabel : MonoBehaviour
{
	public void OnEnable()
	{
		this.UpdateText();
	}

	public void UpdateText()
	{
		this.GetComponent<Text>().text = ((ServerManager.Instance.JackpotText != null) ? ServerManager.Instance.JackpotText : string.Empty);
	}
}
