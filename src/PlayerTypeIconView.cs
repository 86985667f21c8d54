/*
 * Shows the player-type sprite only while isAI is set to true; it starts hidden from Awake.
 */
using UnityEngine;

public class PlayerTypeIconView : MonoBehaviour {
	[SerializeField]
	private UISprite spritePlayerType;

	/// <summary>
	/// 開始処理
	/// </summary>
    private void Awake()
    {
		isAI = false;
	}
	
	public bool isAI{
		set{
			spritePlayerType.transform.gameObject.SetActive(value);
		}
	}

}
