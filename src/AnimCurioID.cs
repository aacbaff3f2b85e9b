/// <summary>
/// Animator "iState" of the fly reward.
/// </summary>
public enum AnimCurioID
{
	NORMAL = 0,
}
