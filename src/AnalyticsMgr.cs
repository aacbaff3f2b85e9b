using System;
using System.Collections.Generic;
using UnityEngine;
using ScottGarland;

#if UNITY_ANALYTICS
using UnityEngine.Analytics;
#endif // UNITY_ANALYTICS

using Firebase;
using Firebase.Analytics;
using Toast.Analytics;
using com.adjust.sdk;

public class AnalyticsMgr : MonoBehaviour
{
	void Start()
	{
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen);
	}

	void OnApplicationPause(bool pause)
	{
		if (pause) {
			GameAnalytics.traceDeactivation();
		} else {
			GameAnalytics.traceActivation();
		}
	}

	protected void InitFirst()
	{

		#if UNITY_ANALYTICS
		// CUSTOMEVENT

        Analytics.CustomEvent("EventNewDay", new Dictionary<string, object>
												{
													{"stage", 1 },
													{"cnt_rein", 0 }
												});  
        // rein
		Analytics.CustomEvent("EventRein", new Dictionary<string, object>
												{
													{"cnt_rein", 0 }
												});
		// highest stage
		Analytics.CustomEvent("EventHighestStage", new Dictionary<string, object>
												{
													{"stage", 1 },
													{"cnt_rein", 0 }
												});

		// dungeon clear
		Analytics.CustomEvent("EventDungeonClear", new Dictionary<string, object>
												{
													{"dungeon_type", 0 },
													{"dungeon_diff", 1 }
												});
		// highest dungeon
		Analytics.CustomEvent("EventHighestDungeon", new Dictionary<string, object>
												{
													{"dungeon", 1 }
												});
        // char get														
		Analytics.CustomEvent("EventCharHave", new Dictionary<string, object>
												{
													{"char_name", "marllin" }
												});
		Analytics.CustomEvent("EventCharGet", new Dictionary<string, object>
												{
													{"char_name", "marllin" },
													{"char_count", 0}
												});
        // char promote													
		Analytics.CustomEvent("EventCharPromote", new Dictionary<string, object>
												{
													{"char_name", "marllin" },
													{"promote_star", 0 }
												});
		// booty haven't
		Analytics.CustomEvent("EventBootyHave", new Dictionary<string, object>
												{
													{"booty_name", 0 },
													{"booty_have", 0 }
												});
        // ads watch 
        Analytics.CustomEvent("EventShowAds", new Dictionary<string, object>
                                                {
                                                    {"ads_zone", "shop_dia" }
                                                });                                             
        // buy shop 															
		Analytics.CustomEvent("EventBuyShop", new Dictionary<string, object>
												{
													{"use_name", 0 }
												});
		// use diamond												
		Analytics.CustomEvent("EventUseDia", new Dictionary<string, object>
												{
													{"use_name", "CharSlot" },
													{"use_dia", 100 }
												});
		// use cash
		Analytics.CustomEvent("EventUseCash", new Dictionary<string, object>
												{
													{"use_name", "dia1" }
												});
		decimal price = (decimal)2.99;										
		Analytics.Transaction("dia1", price, "USD");

		#endif // UNITY_ANALYTICS
	}

	public static void EventNewDay()
	{
		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventNewDay", new Dictionary<string, object>
												{
													{"stage", DataMgr.playData.StageBest },
													{"cnt_rein", DataMgr.playData.ReinCount }
												});
		#endif // UNITY_ANALYTICS
	}

	public static void EventRein()
	{
		#if UNITY_ANALYTICS
		// rein
		Analytics.CustomEvent("EventRein", new Dictionary<string, object>
												{
													{"cnt_rein", DataMgr.playData.ReinCount }
												});
        FirebaseAnalytics.LogEvent("EventRein", "cnt_rein", DataMgr.playData.ReinCount);
		#endif // UNITY_ANALYTICS
	}

	public static void EventStage()
	{
		#if UNITY_ANALYTICS
		long iStageBest = DataMgr.playData.StageBest;
		if( (iStageBest >=1 && iStageBest <= 10 )
		 || iStageBest == 20
		 || iStageBest == 30
		 || iStageBest == 40
		 || iStageBest == 50
		 || iStageBest == 60
		 || iStageBest == 70
		 || iStageBest == 80
		 || iStageBest == 90
		 || iStageBest == 100
		 || iStageBest == 150
		 || iStageBest == 200
		 || iStageBest == 250
		 || iStageBest == 300
		 || iStageBest == 400
		 || iStageBest == 500
		 || iStageBest == 600
		 || iStageBest == 700
		 || iStageBest == 800
		 || iStageBest == 900
		 || iStageBest == 1000
		 || iStageBest == 1100
		 || iStageBest == 1200
		 || iStageBest == 1300
		 || iStageBest == 1400
		 || iStageBest == 1500
		 || iStageBest == 1600
		 || iStageBest == 1700
		 || iStageBest == 1800
		 || iStageBest == 1900
		 || iStageBest == 2000
		 || iStageBest == 2100
		 || iStageBest == 2200
		 || iStageBest == 2300
		 || iStageBest == 2400
		 || iStageBest == 2500
		 || iStageBest == 2600
		 || iStageBest == 2700
		 || iStageBest == 2800
		 || iStageBest == 2900
		 || iStageBest == 3000
		 || iStageBest == 3100
		 || iStageBest == 3200
		 || iStageBest == 3300
		 || iStageBest == 3400
		 || iStageBest == 3500
		 || iStageBest == 3600
		 || iStageBest == 3700
		 || iStageBest == 3800
		 || iStageBest == 3900
		 || iStageBest == 4000
		 || iStageBest == 4100
		 || iStageBest == 4200
		 || iStageBest == 4300
		 || iStageBest == 4400
		 || iStageBest == 4500
		 || iStageBest == 4600
		 || iStageBest == 4700
		 || iStageBest == 4800
		 || iStageBest == 4900
		 || iStageBest == 5000
		 || iStageBest == 5100
		 || iStageBest == 5200
		 || iStageBest == 5300
		 || iStageBest == 5400
		 || iStageBest == 5500
		 || iStageBest == 5600
		 || iStageBest == 5700
		 || iStageBest == 5800
		 || iStageBest == 5900
		 || iStageBest == 6000
		 || iStageBest == 6100
		 || iStageBest == 6200
		 || iStageBest == 6300
		 || iStageBest == 6400
		 || iStageBest == 6500
		 || iStageBest == 6600
		 || iStageBest == 6700
		 || iStageBest == 6800
		 || iStageBest == 6900
		 || iStageBest == 7000
		 || iStageBest == 7100
		 || iStageBest == 7200
		 || iStageBest == 7300
		 || iStageBest == 7400
		 || iStageBest == 7500
		 || iStageBest == 7600
		 || iStageBest == 7700
		 || iStageBest == 7800
		 || iStageBest == 7900
		 || iStageBest == 8000
		 || iStageBest == 8100
		 || iStageBest == 8200
		 || iStageBest == 8300
		 || iStageBest == 8400
		 || iStageBest == 8500
		 || iStageBest == 8600
		 || iStageBest == 8700
		 || iStageBest == 8800
		 || iStageBest == 8900
		 || iStageBest == 9000
		 || iStageBest == 9100
		 || iStageBest == 9200
		 || iStageBest == 9300
		 || iStageBest == 9400
		 || iStageBest == 9500
		 || iStageBest == 9600
		 || iStageBest == 9700
		 || iStageBest == 9800
		 || iStageBest == 9900
		 || iStageBest == 10000
		 || iStageBest == 10100
		 || iStageBest == 10200
		 || iStageBest == 10300
		 || iStageBest == 10400
		 || iStageBest == 10500
		 || iStageBest == 10600
		 || iStageBest == 10700
		 || iStageBest == 10800
		 || iStageBest == 10900
		 || iStageBest == 11000
		 || iStageBest == 11100
		 || iStageBest == 11200
		 || iStageBest == 11300
		 || iStageBest == 11400
		 || iStageBest == 11500
		 || iStageBest == 11600
		 || iStageBest == 11700
		 || iStageBest == 11800
		 || iStageBest == 11900
		 || iStageBest == 12000
		 || iStageBest == 12100
		 || iStageBest == 12200
		 || iStageBest == 12300
		 || iStageBest == 12400
		 || iStageBest == 12500
		 || iStageBest == 12600
		 || iStageBest == 12700
		 || iStageBest == 12800
		 || iStageBest == 12900
		 || iStageBest == 13000
		 || iStageBest == 13100
		 || iStageBest == 13200
		 || iStageBest == 13300
		 || iStageBest == 13400
		 || iStageBest == 13500
		 || iStageBest == 13600
		 || iStageBest == 13700
		 || iStageBest == 13800
		 || iStageBest == 13900
		 || iStageBest == 14000
		 || iStageBest == 14500
		 || iStageBest == 15000
		 || iStageBest == 15500
		 || iStageBest == 16000
		 || iStageBest == 16500
		 || iStageBest == 17000
		 || iStageBest == 17500
		 || iStageBest == 18000
		 || iStageBest == 18500
		 || iStageBest == 19000
		 || iStageBest == 19500
		 || iStageBest == 20000
		 || iStageBest == 21000
		 || iStageBest == 22000
		 || iStageBest == 23000
		 || iStageBest == 24000
		 || iStageBest == 25000
		 || iStageBest == 26000
		 || iStageBest == 27000
		 || iStageBest == 28000
		 || iStageBest == 29000
		 || iStageBest == 30000
		 || iStageBest == 31000
		 || iStageBest == 32000
		 || iStageBest == 33000
		 || iStageBest == 34000
		 || iStageBest == 35000
		 || iStageBest == 36000
		 || iStageBest == 37000
		 || iStageBest == 38000
		 || iStageBest == 39000
		 || iStageBest == 40000
		 || iStageBest == 41000
		 || iStageBest == 42000
		 || iStageBest == 43000
		 || iStageBest == 44000
		 || iStageBest == 45000
		 || iStageBest == 46000
		 || iStageBest == 47000
		 || iStageBest == 48000
		 || iStageBest == 49000
		 || iStageBest == 50000
		)
		{
			// highest stage
			Analytics.CustomEvent("EventHighestStage", new Dictionary<string, object>
												{
													{"stage", DataMgr.playData.StageBest },
													{"cnt_rein", DataMgr.playData.ReinCount }
												});
			GameAnalytics.traceLevelUp((int)DataMgr.playData.StageBest);

			FirebaseAnalytics.LogEvent("EventHighestStage", "stage", DataMgr.playData.StageBest);
		}

		#endif // UNITY_ANALYTICS
		
		if(DataMgr.playData.StageBest == 10)
		{
			AdjustEvent adjustEvent = new AdjustEvent ("EventStage10");
			Adjust.trackEvent (adjustEvent);
		}
	}

	public static void EventDungeonClear(int idgtype, int idgdiff)
	{
		idgdiff++;

		#if UNITY_ANALYTICS
		// dungeon clear
		Analytics.CustomEvent("EventDungeonClear", new Dictionary<string, object>
												{
													{"dungeon_type", idgtype },
													{"dungeon_diff", idgdiff }
												});

		GameAnalytics.traceEvent("dungeon", "EventDungeonClear", idgtype.ToString(), "-", idgdiff, (int)(long)DataMgr.playData.StageBest);
		var eventDungeonClear_type_par = new Parameter("dungeon_type", idgtype);
		var eventDungeonClear_diff_par = new Parameter("dungeon_diff", idgdiff);
		FirebaseAnalytics.LogEvent("EventDungeonClear", eventDungeonClear_type_par, eventDungeonClear_diff_par);
		
		#endif // UNITY_ANALYTICS
	}

	public static void EventDungeonHighest(int idgdiff)
	{
		idgdiff++;

		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventHighestDungeon", new Dictionary<string, object>
												{
													{"dungeon", idgdiff }
												});

		GameAnalytics.traceEvent("dungeon", "EventHighestDungeon", "-", "-", idgdiff, (int)(long)DataMgr.playData.StageBest);

		FirebaseAnalytics.LogEvent("EventHighestDungeon", "dungeon", idgdiff);

		#endif // UNITY_ANALYTICS
	}

	public static void EventCharGet(string charname, int icharcnt)
	{
		#if UNITY_ANALYTICS
		// char get has new char
		if(icharcnt == 0)
		{
			Analytics.CustomEvent("EventCharHave", new Dictionary<string, object>
													{
														{"char_name", charname }
													});
		}
		
		Analytics.CustomEvent("EventCharGet", new Dictionary<string, object>
												{
													{"char_name", charname },
													{"char_count", icharcnt}
												});
		#endif // UNITY_ANALYTICS

		if(icharcnt == 0)
		{
			// Get new char
			AdjustEvent adjustEvent = new AdjustEvent(String.Format("EventCharHave_{0}", charname));
			Adjust.trackEvent (adjustEvent);
		}
		
		if(icharcnt == 0)
		{
			// Get new char
			GameAnalytics.traceEvent("character", "EventCharHave", charname, "-", 0, (int)(long)DataMgr.playData.StageBest);
		}
		GameAnalytics.traceEvent("character", "EventCharGet", charname, "-", icharcnt, (int)(long)DataMgr.playData.StageBest);
		
		var eventCharGet_name_par = new Parameter("char_name", charname);
		var eventCharGet_count_par = new Parameter("char_count", icharcnt);
		if(icharcnt == 0)
		{
			FirebaseAnalytics.LogEvent("EventCharHave", eventCharGet_name_par );
		}
		FirebaseAnalytics.LogEvent("EventCharGet", eventCharGet_name_par, eventCharGet_count_par);
	}

	public static void EventCharPromote(string charname, int istar)
	{
		#if UNITY_ANALYTICS
		
		Analytics.CustomEvent("EventCharPromote", new Dictionary<string, object>
												{
													{"char_name", charname },
													{"promote_star", istar }
												});
		#endif // UNITY_ANALYTICS

		AdjustEvent adjustEvent = new AdjustEvent(String.Format("EventCharPromote_{0}", charname));
		Adjust.trackEvent (adjustEvent);

		GameAnalytics.traceEvent("character", "EventCharPromote", charname, "-", istar, (int)(long)DataMgr.playData.StageBest);
		
		var eventCharPromote_name_par = new Parameter("char_name", charname);
		var eventCharPromote_count_par = new Parameter("promote_star", istar);
		FirebaseAnalytics.LogEvent("EventCharPromote", eventCharPromote_name_par, eventCharPromote_count_par);
	}

	public static void EventBootyHave(int bootyindex, bool bhave)
	{
		// bool to int
		int myBool = System.Convert.ToInt32(bhave);

		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventBootyHave", new Dictionary<string, object>
												{
													{"booty_name", bootyindex },
													{"booty_have", myBool }
												});
		#endif // UNITY_ANALYTICS

		GameAnalytics.traceEvent("booty", "EventBootyHave", bootyindex.ToString(), "-", bhave ? 1 : -1, (int)(long)DataMgr.playData.StageBest);

		var eventBootyHave_name_par = new Parameter("booty_name", bootyindex);
		var eventBootyHave_have_par = new Parameter("booty_have", myBool);
		FirebaseAnalytics.LogEvent("EventBootyHave", eventBootyHave_name_par, eventBootyHave_have_par);
	}

    public static void EventShowAds(string adszone)
    {
        #if UNITY_ANALYTICS
		Analytics.CustomEvent("EventShowAds", new Dictionary<string, object>
												{
													{"ads_zone", adszone }
												});
		#endif // UNITY_ANALYTICS

		AdjustEvent adjustEvent = new AdjustEvent(String.Format("EventShowAds_{0}", adszone));
		Adjust.trackEvent (adjustEvent);

		GameAnalytics.traceEvent("ads", "EventShowAds", adszone, "-", 1, (int)(long)DataMgr.playData.StageBest);
    }

	public static void EventBuyShop(int index)
	{
		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventBuyShop", new Dictionary<string, object>
												{
													{"use_name", index }
												});

		AdjustEvent adjustEvent = new AdjustEvent(String.Format("EventBuyShop_{0}", index));
		Adjust.trackEvent (adjustEvent);
		#endif // UNITY_ANALYTICS

		GameAnalytics.traceEvent("shop", "EventBuyShop", index.ToString(), "-", 1, (int)(long)DataMgr.playData.StageBest);

		var eventBuyShop_name_par = new Parameter("use_name", index);
		FirebaseAnalytics.LogEvent("EventBuyShop", eventBuyShop_name_par);
	}

	public static void EventUseDia(string itemname, BigInteger biprice)
	{
		int iprice = -1;
		int.TryParse(biprice.ToString(), out iprice);

		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventUseDia", new Dictionary<string, object>
												{
													{"use_name", itemname },
													{"use_dia", iprice }
												});

		AdjustEvent adjustEvent = new AdjustEvent(String.Format("EventUseDia_{0}", itemname));
		Adjust.trackEvent (adjustEvent);
		#endif

		double icurrencyamount = 1;
		double.TryParse(biprice.ToString(), out icurrencyamount);
		GameAnalytics.traceMoneyAcquisition(itemname, "0", icurrencyamount, (int)(long)DataMgr.playData.StageBest);

		var eventUseDia_name_par = new Parameter("use_name", itemname);
		var eventUseDia_have_par = new Parameter("use_dia", iprice);
		FirebaseAnalytics.LogEvent("EventUseDia", eventUseDia_name_par, eventUseDia_have_par);
	}

	/// price is in USD
	public static void EventUseCash(string productId, decimal price, string currency, string receipt = null, string signature = null, string transactionId = null)
	{
		if (string.IsNullOrEmpty(productId)) return;

		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventUseCash", new Dictionary<string, object>
												{
													{"use_name", productId }
												});
		Analytics.Transaction(productId, price, currency, receipt, signature);
		AdjustEvent adjustCashEvent = new AdjustEvent (productId);
		adjustCashEvent.setTransactionId(transactionId);
		adjustCashEvent.setRevenue(decimal.ToDouble(price), currency);
		Adjust.trackEvent(adjustCashEvent);
		#endif

		float fPrice = (float)price;
		GameAnalytics.tracePurchase(productId, fPrice, fPrice, currency, (int)(long)DataMgr.playData.StageBest);

		// https://help.appsflyer.com/hc/en-us/articles/207032126#use-s2s-to-renew-revenue-events
		Dictionary<string, string> revenueEventValues = new Dictionary<string, string> ();
		revenueEventValues.Add ("af_currency", currency);
		revenueEventValues.Add ("af_revenue", price.ToString());
		revenueEventValues.Add ("af_quantity", "1");
		AppsFlyer.trackRichEvent ("af_purchase", revenueEventValues);
	}

	public static void EventUseCash(string productId)
	{
		if (string.IsNullOrEmpty(productId)) return;

		#if UNITY_ANALYTICS
		Analytics.CustomEvent("EventUseCash", new Dictionary<string, object>
												{
													{"use_name", productId }
												});

		#endif

	}
}
