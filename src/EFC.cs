/// <summary>
/// Effect numbers of the kano bonuses (DataMgr.CalcKanoEfc*, Global.arEFC_TextColon). Int
/// constants, not an enum: KanoMgr passes them to int parameters without a cast.
/// ReinStage and SRate follow CalcKanoEfc, the code that computes the bonus: 33 is bonus 4
/// (EFC_KanoBonus4, rebirth stage) and 34 is bonus 5 (EFC_KanoBonus5, skill rate). The booty
/// effect numbers (Global.eCharAddType) have them the other way round (33 COMB_SRATE, 34
/// COMB_STAGE); the kano numbers do not go through that table.
/// </summary>
public static class EFC
{
	public const int QGold = 13;
	public const int ReinPoint = 19;
	public const int AtkDefHp = 23;
	public const int ReinStage = 33;
	public const int SRate = 34;
}
