/*
 * Runs HTTP exchanges with a server as coroutines, so nothing is sent until a caller iterates
 * them, for example through StartCoroutine. A lazily found or created singleton gives access to
 * them. Results reach the caller only through callbacks. The string variants pass the response
 * body, or null on failure. The bool variants pass the body parsed as a boolean, or false on
 * failure. SendDataToServer reports nothing back to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

public class DataPassManager : MonoBehaviour
{
    private static DataPassManager instance;
    /// <summary>
    /// Reuses any DataPassManager already in the scene; only if none exists does it create a new
    /// GameObject to host one, and the result is cached in the static field.
    /// </summary>
    public static DataPassManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(DataPassManager)) as DataPassManager;
            }

            if (instance == null)
            {
                GameObject singleton = new GameObject("DataPassManager");
                instance = singleton.AddComponent(typeof(DataPassManager)) as DataPassManager;
            }
            return instance;
        }
    }
    /// <summary>
    /// With a form, WWW posts the fields; without one, it issues a plain GET. Errors are only
    /// logged, so callers cannot tell success from failure.
    /// </summary>
    public IEnumerator SendDataToServer(string urlpath, WWWForm wwwform)
    {
        WWW www;
        if (wwwform == null)
            www = new WWW(urlpath);
        else
            www = new WWW(urlpath, wwwform);

        yield return www;

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error: SendDataToServer");
            yield break;
        }
    }

    /// <summary>
    /// The single pair is sent as a request header, not as a query or body field.
    /// </summary>
    public IEnumerator LoadDataFromServer(string urlpath, KeyValuePair<string,string> form, Action<string> result)
    {
        UnityWebRequest request = UnityWebRequest.Get(urlpath);
        request.SetRequestHeader(form.Key, form.Value);

        // Suspends the coroutine until the request finishes.
        yield return request.Send();
        if (!request.isDone || request.isError)
        {
            Debug.Log("Error: RecvDataFromServer");
            result(null);
            // Disposed on both paths, so the request is released even on error.
            request.Dispose();
            yield break;
        }
        result(request.downloadHandler.text);

        request.Dispose();
    }
    /// <summary>
    /// Each dictionary entry becomes a request header; a null dictionary sends the request with no
    /// extra headers.
    /// </summary>
    public IEnumerator LoadDataFromServer(string urlpath, Dictionary<string, string> form, Action<string> result)
    {
        UnityWebRequest request = UnityWebRequest.Get(urlpath);
        if (form != null)
        {
            foreach (KeyValuePair<string, string> keypair in form)
            {
                request.SetRequestHeader(keypair.Key, keypair.Value);
            }
        }
        yield return request.Send();
        if (!request.isDone || request.isError)
        {
            Debug.Log("Error: RecvDataFromServer");
            result(null);
            request.Dispose();
            yield break;
        }
        result(request.downloadHandler.text);

        request.Dispose();
    }
    public IEnumerator RecvDataFromServer(string urlpath, WWWForm wwwform, Action<string> result)
    {
        WWW www;
        if (wwwform == null)
            www = new WWW(urlpath);
        else
            www = new WWW(urlpath, wwwform);

        yield return www;

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error: RecvDataFromServer");
            result(null);
            yield break;
        }
        result(www.text);


    }
    /// <summary>
    /// A body that is not "true" or "false" leaves bres false, which callers cannot tell apart from
    /// a network failure.
    /// </summary>
    public IEnumerator LoadDataFromServer(string urlpath, Dictionary<string, string> form, Action<bool> result)
    {
        UnityWebRequest request = UnityWebRequest.Get(urlpath);
        if (form != null)
        {
            foreach (KeyValuePair<string, string> keypair in form)
            {
                request.SetRequestHeader(keypair.Key, keypair.Value);
            }
        }
        yield return request.Send();
        if (!request.isDone || request.isError)
        {
            Debug.Log("Error: RecvDataFromServer");
            result(false);
            request.Dispose();
            yield break;
        }
        bool bres = false;
        bool.TryParse(request.downloadHandler.text, out bres);
        result(bres);

        request.Dispose();
    }
    /// <summary>
    /// Same parsing as the UnityWebRequest bool variant, but failures are logged as errors.
    /// </summary>
    public IEnumerator RecvDataFromServer(string urlpath, WWWForm wwwform, Action<bool> result)
    {
        WWW www;
        if (wwwform == null)
            www = new WWW(urlpath);
        else
            www = new WWW(urlpath, wwwform);

        yield return www;

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Error: RecvDataFromServer");
            result(false);
            yield break;
        }
        bool bres = false;
        bool.TryParse(www.text, out bres);
        result(bres);

    }
}
