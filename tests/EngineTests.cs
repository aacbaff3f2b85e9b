using SelroLin;
using UnityEngine;
using Xunit;

public class EngineTests : GameTest
{
	[Fact]
	public void ServerReplyFillsBigIntegersAndDatesThroughItsCallback()
	{
		// Fields with a leading underscore carry big integers and dates as text.
		var chr = JsonUtility.FromJson<sCharData>("{\"ID\":3,\"_BaseAtk\":\"123456789012345678901234567890\",\"_BaseHp\":\"\"}");
		Assert.Equal(3, chr.ID);
		Assert.Equal("123456789012345678901234567890", chr.BaseAtk.ToString());
		Assert.Equal("1000", chr.BaseHp.ToString());	// empty text falls back to the default

		var mail = JsonUtility.FromJson<sMailData>("{\"ID\":1,\"_MailAt\":\"2018-09-15 14:27:30\",\"_MailExpired\":\"bad\"}");
		Assert.Equal(new System.DateTime(2018, 9, 15, 14, 27, 30), mail.MailAt);
		// Date text that cannot be parsed becomes DateTime.MinValue.
		Assert.Equal(System.DateTime.MinValue, mail.MailExpired);
		// Writing back uses the same "yyyy-MM-dd HH:mm:ss" text.
		Assert.Contains("\"_MailAt\":\"2018-09-15 14:27:30\"", JsonUtility.ToJson(mail));
	}

	class Unit : FSMBase
	{
		public int idles;
		protected override void Idle() { idles++; }
	}

	[Fact]
	public void StateMachineRunsItsStateMethodEveryFrameByInvoke()
	{
		var go = new GameObject("unit");
		var unit = go.AddComponent<Unit>();
		// Two frames give two Idle calls, one per frame.
		EngineLoop.Frame();
		EngineLoop.Frame();
		Assert.Equal("Idle", unit.GetState());
		Assert.Equal(2, unit.idles);
		// While the object is inactive no frame runs the state method.
		go.SetActive(false);
		EngineLoop.Frame();
		Assert.Equal(2, unit.idles);
	}
}
