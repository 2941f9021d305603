/*
 * Drives the revive panel, hidden at start: ShowRebornUI fills in the killer's and local player's
 * names and shows it, and each button hides it before GameController revives or leaves to the
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;


public class GameRebornUIController : MonoBehaviour {

	public static GameRebornUIController Instance = null;

	public Text myText;
	public Text killerText;

	
	public GameRebornUIController() {
	}

	void Awake () {
		Instance = this;
	}

	void Start () {
		// Hiding here, after Awake has set Instance, lets other code still reach the panel while
		// it waits inactive.
		this.gameObject.SetActive (false);

	}

	void Update () {
	
	}

	public void ExitBtDidClicked() {
		this.gameObject.SetActive (false);

		// 数据上报:观战退出
		DortevoReport.Send(EventTag.DEAD_LEAVE, GameController.Instance.mEventRepotController.getReportDicBase());


		// 退回菜单
		GameController.Instance.LeaveToMenu ();	
	}

	public void RebornBtDidClicked() {
		this.gameObject.SetActive (false);

		GameController.Instance.OnReborn ();
	}

	/// <summary>
	/// 尝试显示复活界面
	/// </summary>
	public void ShowRebornUI(string killerName) {
		killerText.text = killerName;
		myText.text = GameController.Instance.MyPlayerMove.PlayerName;

		this.gameObject.SetActive (true);
	}

}
