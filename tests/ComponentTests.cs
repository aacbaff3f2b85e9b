using SimpleSQL;
using UnityEngine;
using Xunit;

public class ComponentTests : GameTest
{
	class Target : MonoBehaviour
	{
		public int clicks;
		public void OnTapped() { clicks++; }
	}

	[Fact]
	public void ButtonRunsItsClickDelegateOnAPressAndRepeatsWhileHeld()
	{
		var go = new GameObject("btn");
		var target = go.AddComponent<Target>();
		var btn = go.AddComponent<UIButtonIV>();
		// Set before the first frame so the hold-to-repeat behaviour is in force when the press
		// arrives.
		btn.bPressing = true;
		btn.onClick.Add(new EventDelegate(target, "OnTapped"));
		// One frame lets the button start up before any input is sent.
		EngineLoop.Frame();

		UICamera.Press(go);
		Assert.Equal(1, target.clicks);
		EngineLoop.RunFor(1.1f);	// first repeat after fFirstPressDelay (1 s)
		Assert.Equal(2, target.clicks);
		UICamera.Release(go);
		// After release no further repeats arrive, however long the wait.
		EngineLoop.RunFor(1f);
		Assert.Equal(2, target.clicks);

		// A disabled button ignores even a full click.
		btn.IsEnabled = false;
		UICamera.Click(go);
		Assert.Equal(2, target.clicks);
	}

	[Fact]
	public void SqlDemoListsTheJoinedRowsAndTheMissingRecordNotice()
	{
		var go = new GameObject("db");
		// Kept inactive while dbManager and outputText are wired, so the demo's start-up finds
		// both set when the object is switched on.
		go.SetActive(false);
		var db = go.AddComponent<SimpleSQLManager>();
		var demo = go.AddComponent<SimpleTable>();
		demo.dbManager = db;
		demo.outputText = new GameObject("out").AddComponent<GUIText>();
		go.SetActive(true);
		db.Execute("CREATE TABLE WeaponType (WeaponTypeID INTEGER PRIMARY KEY, Description TEXT)");
		db.Execute("CREATE TABLE Weapon (WeaponID INTEGER PRIMARY KEY, WeaponName TEXT, Damage INTEGER, Cost INTEGER, Weight REAL, WeaponTypeID INTEGER)");
		db.Execute("INSERT INTO WeaponType VALUES (?, ?)", 1, "Blade");
		db.Execute("INSERT INTO Weapon VALUES (?, ?, ?, ?, ?, ?)", 1, "Sword", 10, 100, 2.5, 1);
		// WeaponTypeID 9 has no WeaponType row, so the join leaves this weapon out of the output.
		db.Execute("INSERT INTO Weapon VALUES (?, ?, ?, ?, ?, ?)", 2, "Orphan", 1, 1, 1, 9);
		// The demo writes its text during this frame, after the tables exist.
		EngineLoop.Frame();

		Assert.Contains("Name: 'Sword' Damage:10 Cost:100 Weight:2.5 Type:Blade", demo.outputText.text);
		Assert.DoesNotContain("Orphan", demo.outputText.text);
		Assert.EndsWith("WeaponID > 4: No record found\n", demo.outputText.text);
	}
}
