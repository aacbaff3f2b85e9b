using UnityEngine;

/// <summary>
/// Plays the story scenarios ("adv" scenes, named in DataMgr.scenarioDataWList) and the one-time
/// tutorials over the game. GameMgr holds the stage back while a story scenario plays and is told
/// through ScenarioPlayEnd when it ends; FlyRewMgr and the offline summary wait while IsPlaying.
/// </summary>
public class AdvConnectMgr : MonoBehaviour
{
	// PlayerPrefs keys of the tutorials already shown.
	protected const string STR_PREFS_TUTO = "tuto{0}";
	protected const string STR_PREFS_TUTO30 = "tutostage30";
	// Scenario names of the tutorials.
	protected const string STR_TUTO = "Tutorial-{0}";
	protected const string STR_TUTO30 = "Tutorial-Stage30";

	#region "Manager Component"
	[Header("Manager Component")]
	[SerializeField] protected GameMgr gameMgr;
	#endregion

	#region "UI"
	[Space(5), Header("UI")]
	[SerializeField] protected GameObject goGroupAdv;
	[SerializeField] protected UILabel lblScenario;
	#endregion

	protected bool bPlaying = false;
	// A tutorial is not one of GameMgr's story scenarios, so its end is not reported there.
	protected bool bTutorial = false;

	public bool IsPlaying
	{
		get { return bPlaying; }
	}

	protected void Start()
	{
		goGroupAdv.SetActive(false);
	}

	/// <summary>
	/// Starts the named scenario over the game. Returns false, playing nothing, when the name is
	/// empty or another scenario is still on screen.
	/// </summary>
	public bool PlayScenario(string strscenario, bool btutorial)
	{
		if (bPlaying || string.IsNullOrEmpty(strscenario))
		{
			return false;
		}

		bPlaying = true;
		bTutorial = btutorial;
		lblScenario.text = strscenario;
		goGroupAdv.SetActive(true);
		return true;
	}

	/// <summary>
	/// The scenario screen's skip/close button: the scenario ends and the game goes on.
	/// </summary>
	public void BtnSkipPressed()
	{
		if (!bPlaying)
		{
			return;
		}

		bPlaying = false;
		goGroupAdv.SetActive(false);
		if (!bTutorial)
		{
			gameMgr.ScenarioPlayEnd();
		}
	}

	/// <summary>
	/// Shows tutorial itutorial (an E_TUTORIAL value) the first time it is asked for. While
	/// another scenario plays it is left unseen, so a later check shows it.
	/// </summary>
	public void OnTutoCheck(int itutorial)
	{
		PlayTutorial(string.Format(STR_PREFS_TUTO, itutorial), string.Format(STR_TUTO, itutorial));
	}

	/// <summary>
	/// GameMgr asks at every stage from 30 on during the first run; the tutorial shows once.
	/// </summary>
	public void CheckTutorialStage30()
	{
		PlayTutorial(STR_PREFS_TUTO30, STR_TUTO30);
	}

	protected void PlayTutorial(string strkey, string strscenario)
	{
		if (PlayerPrefs.GetInt(strkey, 0) == 1)
		{
			return;
		}
		if (!PlayScenario(strscenario, true))
		{
			return;
		}

		PlayerPrefs.SetInt(strkey, 1);
		PlayerPrefs.Save();
	}
}
