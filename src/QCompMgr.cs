public class QCompMgr : Singleton< QCompMgr >{
	protected int	iAddShopAll = -1;

	public QCompMgr(){
	}

	public void ResetAll(){
		iAddShopAll = -1;
	}

	/// <summary>
	/// When the purchase count is 1 or more, the allowance is iaddper minus 10 per purchase.
	/// Example: iaddper 50 with ibuycount 3 gives 20. The long value is cast to int before
	/// subtracting.
	/// </summary>
	public void AlterShopAdd(int ibuycount, long iaddper){

		// 상점 구매횟수에 따른 구매한도 추가

		// 최초 구매가 아닐 때
		if(ibuycount >= 1){
			iAddShopAll = (int)iaddper - (ibuycount * 10);
		}else{
			// 최초 구매
			iAddShopAll = -1;
		}
	}

	public int GetAddShopAll()
	{
		return iAddShopAll;
	}

	public void CalcTotalPercent()
	{
	}

	/// <summary>
	/// Returns the same value as GetAddShopAll.
	/// </summary>
	public int GetTotalTime()
	{
		return iAddShopAll;
	}
}
