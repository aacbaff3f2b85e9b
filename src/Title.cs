using UnityEngine;
using Object = UnityEngine.Object;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ScottGarland;
using System;
using SimpleSQL;
using Stores;
#if !UNITY_EDITOR && UNITY_ANDROID
using LitJson;
#endif

public class Title : MonoBehaviour {
	public Title() {
	}
}
