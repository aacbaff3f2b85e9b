/// <summary>
/// Animator "iState" of the new character popup; 0 is the idle state.
/// </summary>
public enum E_NEWCHAR_ANIM_STATE
{
	EYEBLINK = 0,
}
