/// <summary>
/// One shared instance per type, made on first use. The value managers and StringMgr derive from
/// it, so X.Instance and Singleton<X>.Instance are the same object. Clear drops the instance, and
/// the next Instance builds a fresh one (DataMgr resets the managers this way).
/// </summary>
public class Singleton<T> where T : class, new()
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new T();
			}
			return instance;
		}
	}

	public static void Clear()
	{
		instance = null;
	}
}
