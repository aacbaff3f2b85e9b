/*
 * Plain serializable payload shapes whose public field names must match the keys of the data they
 * are read from. ReqError nests the code and message under an errors field, and ABInfoList wraps
 * ABInfo entries in an items array.
 */
using System;
using UnityEngine;
using SelroLin;

namespace SelroLin
{
    #region FW.Services.AuthGate

    [Serializable]
    public class IVXigncodeSeed
    {
        public string seed;
    }

    [Serializable]
    public class IVXigncodeCookie
    {
        public bool isValidCookie;
    }

    #endregion

    #region FW.Game.AssetBundle
    [Serializable]
    public class ABInfo
    {
        public string Name;
        public string HashVersion;
        public long Size;
    }
    [Serializable]
    public class ABInfoList
    {
        public ABInfo[] items;
    }
    #endregion
    
    #region FW.Services.Base
    [System.Serializable]
    public class ReqError
    {
        public ErrorCodeMsg errors;
    }

    [System.Serializable]
    public class ErrorCodeMsg
    {
        public int code;
        public string message;
    }
    #endregion
}
