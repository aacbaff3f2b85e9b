/// <summary>
/// Values shared by the skill code.
/// </summary>
public static class ConstValue
{
	// SkillController.PresetBuff / PresetSubEfc slot used for a passive's effect.
	public const int EFFECT_PASSIVE = 1;
}
