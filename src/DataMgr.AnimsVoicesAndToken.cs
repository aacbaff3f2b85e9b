/*
 * Keeps a reference-counted cache of Unity asset bundles for large-character, character and enemy
 * Spine animations, character voices and looping BGM, and refreshes the signed-in Firebase user's
 * ID token. A GetSkData*, GetLoopBGM or PreloadAssetVoice call loads
 * "<persistentDataPath>/AssetBundles/<kind>/<name>.unity3d" on first use and adds one reference
 * per call, while the matching UnloadAsset* call takes one away. For most kinds, a periodic Check*
 * call marks entries left at zero references and queues them on the second consecutive check. A
 * coroutine then unloads the queued bundles a frame later, after checking each name again. The
 * *Force methods drop a whole kind at once, and RefreshUserToken reports its asynchronous outcome
 * through iRefreshUserToken.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.Storage;
using Firebase.Auth;
using BestHTTP;
using SimpleJSON;

using Spine.Unity;
using E7.Introloop;
using SelroLin;

public partial class DataMgr : MonoBehaviour
{
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // Skeleton Data
    /// <summary>
    /// Drops the cached curio data and unloads its bundle, destroying every asset already taken
    /// from it.
    /// </summary>
    private void UnloadCurioForce()
    {
        // The cached references are cleared before the bundle goes, so the next GetControllerCurio
        // call sees null and loads everything again.
        skCurioAnim = null;
        ctrCurio = null;
        if (assetBundleCurioAnim != null)
        {
            // Unload(true) also destroys the skeleton and controller objects already loaded from
            // this bundle, so any component still holding them is left with destroyed assets.
            assetBundleCurioAnim.Unload(true);
            assetBundleCurioAnim = null;
        }
    }
    /// <summary>
    /// Returns the cached controller, and fills the cache through LoadAssetCurioAnim only when it
    /// is empty, for example on first use or after UnloadCurioForce. Unlike the counted kinds
    /// below, no reference is recorded here.
    /// </summary>
    public RuntimeAnimatorController GetControllerCurio()
    {
        if (ctrCurio != null) {
            return ctrCurio;
        }

        LoadAssetCurioAnim();
        return ctrCurio;
    }

    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // Char Large Data
    private Dictionary<string, SkeletonDataAsset> skCharLargeDic = null; // SkeletonDataAsset for char large anim. path = "charlarge/xxxxx"
    private Dictionary<string, RuntimeAnimatorController> ctrCharLargeDic = null; // RuntimeAnimatorController for char large anim. path = "charlarge/xxxxx"
    /// <summary>
    /// Unloads every large-character bundle whatever its reference count, then forgets all counts.
    /// It also clears bUnloadCharLarge so that no later unload coroutine waits on a flag left set.
    /// </summary>
    private void UnloadCharLargeForce()
    {
        // The three large-character dictionaries are created and nulled together, because
        // LoadAssetCharLargeAnim and CheckAssetCharLargeAnim rebuild all of them whenever
        // assetRefCharLargeDic is null.
        skCharLargeDic = null;
        ctrCharLargeDic = null;

        if (assetRefCharLargeDic != null) {
            foreach (KeyValuePair<string, KVAssetRef> entry in assetRefCharLargeDic) {
                if (entry.Value != null) {
                    if (entry.Value.assetBundle != null) {
                        entry.Value.assetBundle.Unload(true);
                        entry.Value.assetBundle = null;
                    }
                }
            }
            assetRefCharLargeDic = null;
        }
        bUnloadCharLarge = false;
    }
    /// <summary>
    /// Releases one reference taken by GetSkDataCharLargeAnim. With bunloadasset true, the name is
    /// checked at once and its bundle is scheduled for unloading if the count has reached 0.
    /// </summary>
    public void UnloadAssetCharLargeAnim(string strname, bool bunloadasset = true)
    {
        if (assetRefCharLargeDic == null) {
            return;
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        // A name that was never loaded, or was already collected, is ignored, so its count cannot
        // be pushed below what Load recorded.
        if (assetRefCharLargeDic.ContainsKey(strname)) {
            assetRefCharLargeDic[strname].iRef--;
        }
        // With bunloadasset false, only the count drops, and the bundle stays loaded until a later
        // call for the same name passes true or UnloadCharLargeForce runs.
        if(!bunloadasset) {
            return;
        }

        CheckAssetCharLargeAnim(strname);
    }
    /// <summary>
    /// Adds one reference for strname, loading its bundle and pulling out the skeleton data and
    /// controller the first time the name is seen.
    /// </summary>
    private void LoadAssetCharLargeAnim(string strname)
    {
        if (assetRefCharLargeDic == null) {
            assetRefCharLargeDic = new Dictionary<string, KVAssetRef>();
            skCharLargeDic = new Dictionary<string, SkeletonDataAsset>();
            ctrCharLargeDic = new Dictionary<string, RuntimeAnimatorController>();
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        // For a name already loaded, the bundle is reused: the count goes up, and iCheck is reset
        // so that any pending zero-count marking starts over.
        if (assetRefCharLargeDic.ContainsKey(strname)) {
            assetRefCharLargeDic[strname].iRef++;
            assetRefCharLargeDic[strname].iCheck = 0;
        } else {
            KVAssetRef kv = new KVAssetRef();
            kv.iRef++;
            // For a name "x", this builds persistentDataPath +
            // "/AssetBundles/charlarge/x.unity3d".
            string putch = Application.persistentDataPath + "/AssetBundles/" + string.Format("{0}.unity3d", "charlarge/" + strname);
            // If the file is absent, the new entry is discarded and nothing is recorded, so the
            // name stays out of all three dictionaries.
            if (File.Exists(putch)) {
                kv.assetBundle = AssetBundle.LoadFromFile(putch);
                assetRefCharLargeDic.Add(strname, kv);

                // The skeleton asset's name is built by StringMgr from strname and
                // "_SkeletonData", while the controller is always the asset named "Controller"
                // inside the bundle.
                skCharLargeDic.Add(strname, assetRefCharLargeDic[strname].assetBundle.LoadAsset<SkeletonDataAsset>(Singleton<StringMgr>.Instance.CombineAllString(strname, "_SkeletonData")));
                ctrCharLargeDic.Add(strname, assetRefCharLargeDic[strname].assetBundle.LoadAsset<RuntimeAnimatorController>("Controller"));
            }
        }
    }
    /// <summary>
    /// Each call adds a reference, so every call needs one matching UnloadAssetCharLargeAnim.
    /// Callers should therefore fetch the skeleton once per use and not once per frame.
    /// </summary>
    public SkeletonDataAsset GetSkDataCharLargeAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        LoadAssetCharLargeAnim(strname);
        return skCharLargeDic[strname];
    }
    /// <summary>
    /// Adds no reference and does not load. The name must already be in ctrCharLargeDic, normally
    /// because GetSkDataCharLargeAnim was called for it first.
    /// </summary>
    public RuntimeAnimatorController GetControllerCharLargeAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        return ctrCharLargeDic[strname];
    }
    /// <summary>
    /// Unlike the char, enemy, voice and BGM checks, this acts at once on a single name. There is
    /// no two-pass grace period here: the unload starts as soon as its iRef reaches 0.
    /// </summary>
    private void CheckAssetCharLargeAnim(string strname)
    {
        // The dictionaries are created if they are missing, so that the ContainsKey lookup below
        // works even before any load or after a force unload.
        if (assetRefCharLargeDic == null) {
            assetRefCharLargeDic = new Dictionary<string, KVAssetRef>();
            skCharLargeDic = new Dictionary<string, SkeletonDataAsset>();
            ctrCharLargeDic = new Dictionary<string, RuntimeAnimatorController>();
        }
        if (!assetRefCharLargeDic.ContainsKey(strname)) {
            return;
        }

        // A null entry, or one whose count has fallen to exactly 0, is queued for removal.
        bool bremove = false;
        if (assetRefCharLargeDic[strname] == null) {
            bremove = true;
        } else if (assetRefCharLargeDic[strname].iRef == 0) {
            bremove = true;
        }
        // The coroutine unloads the bundle a frame later, dropping the lookup entries with it, and
        // only if the name's count is still 0. A Get call for this name before then keeps the
        // pending bundle with its skeleton and controller.
        if (bremove) {
            StartCoroutine(UnloadUnusedAssetCharLargeAnim(strname));
        }
    }
    /// <summary>
    /// Unloads one large-character bundle after a frame, provided that its name is still present
    /// with a count of 0 at that point.
    /// </summary>
    private IEnumerator UnloadUnusedAssetCharLargeAnim(string strname)
    {
        // Waiting one frame lets a Get call made in the same frame raise the count again, which
        // then cancels the unload below.
        yield return null;

        // bUnloadCharLarge lets only one large-character unload run its removal step at a time.
        // Any other unload waits here frame by frame.
        while (bUnloadCharLarge) {
            yield return null;
        }

        bUnloadCharLarge = true;
        // Each condition is checked again, since a force unload may have nulled the dictionary, or
        // a reload may have raised the count, during the wait.
        if (assetRefCharLargeDic != null && assetRefCharLargeDic.ContainsKey(strname) && assetRefCharLargeDic[strname].iRef == 0) {
            if (assetRefCharLargeDic[strname].assetBundle != null) {
                // Unload(true) destroys the skeleton and controller already handed out from this
                // bundle, as well as the bundle itself.
                assetRefCharLargeDic[strname].assetBundle.Unload(true);
            }
            // All three dictionaries lose the name together, keeping them in step for the next
            // load.
            assetRefCharLargeDic.Remove(strname);
            ctrCharLargeDic.Remove(strname);
            skCharLargeDic.Remove(strname);
        }
        bUnloadCharLarge = false;
    }

    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // Char Data
    private Dictionary<string, SkeletonDataAsset> skCharDic = null; // SkeletonDataAsset for char anim. path = "char/xxxxx"
    private Dictionary<string, RuntimeAnimatorController> ctrCharDic = null; // RuntimeAnimatorController for char anim. path = "char/xxxxx"
    private Dictionary<string, AudioClip> acCharDic = null; // AudioClip for char attack. path = "char/xxxxx"
    /// <summary>
    /// Unloads every character bundle and forgets all counts and cached assets, including the
    /// attack clips. It also clears bUnloadChar.
    /// </summary>
    private void UnloadCharForce()
    {
        skCharDic = null;
        ctrCharDic = null;
        acCharDic = null;

        if (assetRefCharDic != null) {
            foreach (KeyValuePair<string, KVAssetRef> entry in assetRefCharDic) {
                if (entry.Value != null) {
                    if (entry.Value.assetBundle != null) {
                        entry.Value.assetBundle.Unload(true);
                        entry.Value.assetBundle = null;
                    }
                }
            }
            assetRefCharDic = null;
        }
        bUnloadChar = false;
    }
    /// <summary>
    /// Only lowers the count. Unlike the large-character variant, nothing is checked here, and the
    /// bundle goes only after later CheckAssetCharAnim calls.
    /// </summary>
    public void UnloadAssetCharAnim(string strname)
    {
        if (assetRefCharDic == null) {
            return;
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        if (assetRefCharDic.ContainsKey(strname)) {
            assetRefCharDic[strname].iRef--;
        }
    }
    /// <summary>
    /// Adds one reference for strname, loading the bundle and its skeleton, controller and attack
    /// clip the first time the name is seen.
    /// </summary>
    private void LoadAssetCharAnim(string strname)
    {
        if (assetRefCharDic == null) {
            assetRefCharDic = new Dictionary<string, KVAssetRef>();
            skCharDic = new Dictionary<string, SkeletonDataAsset>();
            ctrCharDic = new Dictionary<string, RuntimeAnimatorController>();
            acCharDic = new Dictionary<string, AudioClip>();
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        // A repeat load keeps the existing bundle, raises the count and resets iCheck, which
        // withdraws a name that had been marked once.
        if (assetRefCharDic.ContainsKey(strname)) {
            assetRefCharDic[strname].iRef++;
            assetRefCharDic[strname].iCheck = 0;
        } else {
            KVAssetRef kv = new KVAssetRef();
            kv.iRef++;
            // For a name "x", this builds persistentDataPath + "/AssetBundles/char/x.unity3d".
            // When the file is missing, nothing is recorded.
            string putch = Application.persistentDataPath + "/AssetBundles/" + string.Format("{0}.unity3d", "char/" + strname);
            if (File.Exists(putch)) {
                kv.assetBundle = AssetBundle.LoadFromFile(putch);
                assetRefCharDic.Add(strname, kv);

                skCharDic.Add(strname, assetRefCharDic[strname].assetBundle.LoadAsset<SkeletonDataAsset>(Singleton<StringMgr>.Instance.CombineAllString(strname, "_SkeletonData")));
                ctrCharDic.Add(strname, assetRefCharDic[strname].assetBundle.LoadAsset<RuntimeAnimatorController>("Controller"));
                // The attack sound is the asset named "Attack" in the same bundle. It is held in
                // acCharDic so that GetAtkSoundCharAnim needs no bundle access.
                acCharDic.Add(strname, assetRefCharDic[strname].assetBundle.LoadAsset<AudioClip>("Attack"));
            }
        }
    }
    /// <summary>
    /// Each call takes a reference, which must be balanced by UnloadAssetCharAnim. This is the only
    /// character getter that loads.
    /// </summary>
    public SkeletonDataAsset GetSkDataCharAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        LoadAssetCharAnim(strname);
        return skCharDic[strname];
    }
    /// <summary>
    /// Adds no reference. The name must already be loaded through GetSkDataCharAnim.
    /// </summary>
    public RuntimeAnimatorController GetControllerCharAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        return ctrCharDic[strname];
    }
    /// <summary>
    /// Adds no reference, and reads the "Attack" clip cached at load time. The name must already be
    /// loaded.
    /// </summary>
    public AudioClip GetAtkSoundCharAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        return acCharDic[strname];
    }
    /// <summary>
    /// Meant to be called periodically. An entry is queued only after two checks in a row find its
    /// count at 0. For example, when the count drops to 0, the first check sets iCheck to 1 and
    /// keeps the bundle, and the second check sets it to 2 and queues it. A load between the two
    /// checks resets iCheck to 0.
    /// </summary>
    public void CheckAssetCharAnim()
    {
        if (assetRefCharDic == null) {
            assetRefCharDic = new Dictionary<string, KVAssetRef>();
            skCharDic = new Dictionary<string, SkeletonDataAsset>();
            ctrCharDic = new Dictionary<string, RuntimeAnimatorController>();
            acCharDic = new Dictionary<string, AudioClip>();
        }

        List<string> removelist = null;
        // Names are collected in removelist rather than removed here, because a Dictionary cannot
        // be modified while it is being enumerated.
        foreach (KeyValuePair<string, KVAssetRef> entry in assetRefCharDic) {
            if (string.IsNullOrEmpty(entry.Key)) {
                continue;
            }

            // A null entry holds no bundle to keep, so it is queued at once without the grace
            // period.
            if (entry.Value == null) {
                if (removelist == null) {
                    removelist = new List<string>();
                }
                removelist.Add(entry.Key);
                continue;
            }

            if (entry.Value.iRef == 0) {
                entry.Value.iCheck++;
                // iCheck must exceed 1, so a name has to be seen unused twice before it is queued.
                if (entry.Value.iCheck > 1) {
                    if (removelist == null) {
                        removelist = new List<string>();
                    }
                    removelist.Add(entry.Key);
                }
            }
        }

        // The coroutine drops the lookup entries with the bundle, and only for a name that is still
        // at 0 then, so a load before it runs keeps the pending bundle and its assets.
        if (removelist != null) {
            StartCoroutine(UnloadUnusedAssetCharAnim(removelist));
        }
    }
    /// <summary>
    /// Unloads the queued character bundles a frame after CheckAssetCharAnim, skipping any name
    /// that has been reloaded or already removed in the meantime.
    /// </summary>
    private IEnumerator UnloadUnusedAssetCharAnim(List<string> removelist)
    {
        yield return null;

        while (bUnloadChar) {
            yield return null;
        }

        bUnloadChar = true;
        // Each name is handled on its own, so one reloaded name does not stop the others in the
        // list from being unloaded.
        for (int i = 0; i < removelist.Count; i++) {
            if (string.IsNullOrEmpty(removelist[i])) {
                continue;
            }

            // The dictionary and the count are checked again because a force unload or a reload may
            // have changed them while this coroutine was waiting.
            if (assetRefCharDic != null && assetRefCharDic.ContainsKey(removelist[i]) && assetRefCharDic[removelist[i]].iRef == 0) {
                if (assetRefCharDic[removelist[i]].assetBundle != null) {
                    // Destroys the skeleton, controller and attack clip loaded from this bundle
                    // along with the bundle.
                    assetRefCharDic[removelist[i]].assetBundle.Unload(true);
                }
                // All four character dictionaries drop the name together.
                assetRefCharDic.Remove(removelist[i]);
                acCharDic.Remove(removelist[i]);
                ctrCharDic.Remove(removelist[i]);
                skCharDic.Remove(removelist[i]);
            }
        }
        bUnloadChar = false;
    }

    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // Enemy
    private Dictionary<string, SkeletonDataAsset> skEnemyDic = null; // SkeletonDataAsset for enemy anim. path = "enemy/xxxxx"
    private Dictionary<string, RuntimeAnimatorController> ctrEnemyDic = null; // RuntimeAnimatorController for enemy anim. path = "enemy/xxxxx"
    private Dictionary<string, AudioClip> acEnemyDic = null; // AudioClip for enemy attack. path = "enemy/xxxxx"
    /// <summary>
    /// Unloads every enemy bundle whatever its count, and forgets all enemy counts and cached
    /// assets. It also clears bUnloadEnemy.
    /// </summary>
    private void UnloadEnemyForce()
    {
        skEnemyDic = null;
        ctrEnemyDic = null;
        acEnemyDic = null;

        if (assetRefEnemyDic != null) {
            foreach (KeyValuePair<string, KVAssetRef> entry in assetRefEnemyDic) {
                if (entry.Value != null) {
                    if (entry.Value.assetBundle != null) {
                        entry.Value.assetBundle.Unload(true);
                        entry.Value.assetBundle = null;
                    }
                }
            }
            assetRefEnemyDic = null;
        }
        bUnloadEnemy = false;
    }
    /// <summary>
    /// Only lowers the enemy count. The bundle is freed after two later CheckAssetEnemyAnim calls
    /// find it at 0.
    /// </summary>
    public void UnloadAssetEnemyAnim(string strname)
    {
        if (assetRefEnemyDic == null) {
            return;
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        if (assetRefEnemyDic.ContainsKey(strname)) {
            assetRefEnemyDic[strname].iRef--;
        }
    }

    /// <summary>
    /// Enemy bundles follow the same rules as character bundles: one reference per call, with the
    /// skeleton, controller and "Attack" clip cached on first load.
    /// </summary>
    private void LoadAssetEnemyAnim(string strname)
    {
        if (assetRefEnemyDic == null) {
            assetRefEnemyDic = new Dictionary<string, KVAssetRef>();
            skEnemyDic = new Dictionary<string, SkeletonDataAsset>();
            ctrEnemyDic = new Dictionary<string, RuntimeAnimatorController>();
            acEnemyDic = new Dictionary<string, AudioClip>();
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        if (assetRefEnemyDic.ContainsKey(strname)) {
            assetRefEnemyDic[strname].iRef++;
            assetRefEnemyDic[strname].iCheck = 0;
        } else {
            KVAssetRef kv = new KVAssetRef();
            kv.iRef++;
            // For a name "x", this builds persistentDataPath + "/AssetBundles/enemy/x.unity3d". A
            // missing file records nothing.
            string putch = Application.persistentDataPath + "/AssetBundles/" + string.Format("{0}.unity3d", "enemy/" + strname);
            if (File.Exists(putch)) {
                kv.assetBundle = AssetBundle.LoadFromFile(putch);
                assetRefEnemyDic.Add(strname, kv);

                skEnemyDic.Add(strname, assetRefEnemyDic[strname].assetBundle.LoadAsset<SkeletonDataAsset>(Singleton<StringMgr>.Instance.CombineAllString(strname, "_SkeletonData")));
                ctrEnemyDic.Add(strname, assetRefEnemyDic[strname].assetBundle.LoadAsset<RuntimeAnimatorController>("Controller"));
                acEnemyDic.Add(strname, assetRefEnemyDic[strname].assetBundle.LoadAsset<AudioClip>("Attack"));
            }
        }
    }
    /// <summary>
    /// Takes a reference that UnloadAssetEnemyAnim must release. The controller and attack-sound
    /// getters rely on this call having loaded the name.
    /// </summary>
    public SkeletonDataAsset GetSkDataEnemyAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        LoadAssetEnemyAnim(strname);
        return skEnemyDic[strname];
    }

    /// <summary>
    /// Adds no reference and does not load, so the name must already have been loaded through
    /// GetSkDataEnemyAnim.
    /// </summary>
    public RuntimeAnimatorController GetControllerEnemyAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        return ctrEnemyDic[strname];
    }
    /// <summary>
    /// Adds no reference. It returns the "Attack" clip that was cached when the name was loaded.
    /// </summary>
    public AudioClip GetAtkSoundEnemyAnim(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }

        return acEnemyDic[strname];
    }
    /// <summary>
    /// Applies the same two-check grace period to enemy bundles. A null entry is queued at once,
    /// and a zero-count entry is queued on the second consecutive check.
    /// </summary>
    public void CheckAssetEnemyAnim()
    {
        if (assetRefEnemyDic == null) {
            assetRefEnemyDic = new Dictionary<string, KVAssetRef>();
            skEnemyDic = new Dictionary<string, SkeletonDataAsset>();
            ctrEnemyDic = new Dictionary<string, RuntimeAnimatorController>();
            acEnemyDic = new Dictionary<string, AudioClip>();
        }

        List<string> removelist = null;
        foreach (KeyValuePair<string, KVAssetRef> entry in assetRefEnemyDic) {
            if (string.IsNullOrEmpty(entry.Key)) {
                continue;
            }
            
            if (entry.Value == null) {
                if (removelist == null) {
                    removelist = new List<string>();
                }
                removelist.Add(entry.Key);
                continue;
            }

            if (entry.Value.iRef == 0) {
                entry.Value.iCheck++;
                if (entry.Value.iCheck > 1) {
                    if (removelist == null) {
                        removelist = new List<string>();
                    }
                    removelist.Add(entry.Key);
                }
            }
        }

        if (removelist != null) {
            StartCoroutine(UnloadUnusedAssetEnemyAnim(removelist));
        }
    }
    /// <summary>
    /// Unloads the queued enemy bundles one frame later, serialised by bUnloadEnemy.
    /// </summary>
    private IEnumerator UnloadUnusedAssetEnemyAnim(List<string> removelist)
    {
        yield return null;

        while (bUnloadEnemy) {
            yield return null;
        }

        bUnloadEnemy = true;
        for (int i = 0; i < removelist.Count; i++) {
            if (string.IsNullOrEmpty(removelist[i])) {
                continue;
            }

            // The dictionary and the count are checked again, so a name reloaded during the wait
            // keeps its bundle.
            if (assetRefEnemyDic != null && assetRefEnemyDic.ContainsKey(removelist[i]) && assetRefEnemyDic[removelist[i]].iRef == 0) {
                if (assetRefEnemyDic[removelist[i]].assetBundle != null) {
                    assetRefEnemyDic[removelist[i]].assetBundle.Unload(true);
                }
                assetRefEnemyDic.Remove(removelist[i]);
                acEnemyDic.Remove(removelist[i]);
                ctrEnemyDic.Remove(removelist[i]);
                skEnemyDic.Remove(removelist[i]);
            }
        }
        bUnloadEnemy = false;
    }


    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // Voice
    private void UnloadVoiceForce()
    {
        // Voice entries keep no per-clip cache, because each clip is loaded from the bundle on
        // request. Only the bundles and counts need clearing here.
        if (assetRefVoiceDic != null) {
            foreach (KeyValuePair<string, KVAssetVoiceRef> entry in assetRefVoiceDic) {
                if (entry.Value != null) {
                    if (entry.Value.assetBundle != null) {
                        entry.Value.assetBundle.Unload(true);
                        entry.Value.assetBundle = null;
                    }
                }
            }
            assetRefVoiceDic = null;
        }
        bUnloadVoice = false;
    }
    /// <summary>
    /// Only lowers the voice count. CheckAssetVoice frees the bundle later.
    /// </summary>
    public void UnloadAssetVoice(string strname)
    {
        if (assetRefVoiceDic == null) {
            return;
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        if (assetRefVoiceDic.ContainsKey(strname)) {
            assetRefVoiceDic[strname].iRef--;
        }
    }

    /// <summary>
    /// Adds one reference for a voice bundle. On first load, it counts how many assets are "battle"
    /// and "kano" clips, so that the random getters know their range.
    /// </summary>
    private void LoadAssetVoice(string strname)
    {
        if (assetRefVoiceDic == null) {
            assetRefVoiceDic = new Dictionary<string, KVAssetVoiceRef>();
        }

        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        if (assetRefVoiceDic.ContainsKey(strname)) {
            assetRefVoiceDic[strname].iRef++;
            assetRefVoiceDic[strname].iCheck = 0;
        } else {
            KVAssetVoiceRef kv = new KVAssetVoiceRef();
            kv.iRef++;
            // For a name "x", this builds persistentDataPath + "/AssetBundles/voice/x.unity3d".
            string putch = Application.persistentDataPath + "/AssetBundles/" + string.Format("{0}.unity3d", "voice/" + strname);
            if (File.Exists(putch)) {
                kv.assetBundle = AssetBundle.LoadFromFile(putch);
                if (kv.assetBundle != null) {
                    // Asset names from the bundle carry a directory path, so Path.GetFileName
                    // reduces each one to its file name before the prefix test.
                    string[] strAssetNameArr = kv.assetBundle.GetAllAssetNames();
                    for (int i = 0; i < strAssetNameArr.Length; i++) {
                        strAssetNameArr[i] = Path.GetFileName (strAssetNameArr[i]);
                        // A name that starts with "battle" is counted once, and so is one starting
                        // with "kano". Other clips, such as "skill" or "kokuhaku", count toward
                        // neither.
                        if(strAssetNameArr[i].StartsWith("battle")) {
                            kv.iBattle++;
                        } else if(strAssetNameArr[i].StartsWith("kano")) {
                            kv.iKano++;
                        }
                    }
                }
            }

            // Unlike the animation loaders, the entry is added even when the file is missing or
            // fails to load. The getters then find the name and return null through their
            // null-bundle check.
            assetRefVoiceDic.Add(strname, kv);
        }
    }
    
    /// <summary>
    /// Takes a voice reference, to be released with UnloadAssetVoice. The voice getters below need
    /// the name to have been preloaded, because they index assetRefVoiceDic directly.
    /// </summary>
    public void PreloadAssetVoice(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return;
        }

        LoadAssetVoice(strname);
    }

    /// <summary>
    /// Picks one of the counted "battle" clips at random and loads it from the bundle. The clips
    /// are expected to be numbered from 1.
    /// </summary>
    public AudioClip GetRandVoiceBattle(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        // Returns null when the bundle file was missing, or when the bundle holds no battle clips.
        if (assetRefVoiceDic[strname].assetBundle == null || assetRefVoiceDic[strname].iBattle < 1) {
            return null;
        }

        // Random.Range with int arguments excludes its upper bound. With iBattle = 3, it yields 0
        // to 2, and after the increment that becomes 1 to 3, giving "battle1" to "battle3".
        int iclip = UnityEngine.Random.Range(0, assetRefVoiceDic[strname].iBattle);
        iclip++;
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>(string.Format("battle{0}", iclip));
    }

    public AudioClip GetRandVoiceKano(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null || assetRefVoiceDic[strname].iKano < 1) {
            return null;
        }

        // Works like the battle pick: with iKano = 2, it loads "kano1" or "kano2".
        int iclip = UnityEngine.Random.Range(0, assetRefVoiceDic[strname].iKano);
        iclip++;
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>(string.Format("kano{0}", iclip));
    }
    
    /// <summary>
    /// Loads the fixed-name "skill" clip. This and the other fixed-name getters add no reference,
    /// and they return null when the bundle is missing.
    /// </summary>
    public AudioClip GetVoiceSkill(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null) {
            return null;
        }
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>("skill");
    }

    /// <summary>
    /// Loads the fixed-name "gacha" clip from the preloaded voice bundle. It adds no reference.
    /// </summary>
    public AudioClip GetVoiceGacha(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null) {
            return null;
        }
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>("gacha");
    }
    
    /// <summary>
    /// Loads the fixed-name "catchphrase" clip from the preloaded voice bundle. It adds no
    /// reference.
    /// </summary>
    public AudioClip GetVoiceCatchphrase(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null) {
            return null;
        }
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>("catchphrase");
    }
    
    /// <summary>
    /// Loads the fixed-name "appear" clip from the preloaded voice bundle. It adds no reference.
    /// </summary>
    public AudioClip GetVoiceAppear(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null) {
            return null;
        }
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>("appear");
    }

    /// <summary>
    /// Loads the single clip named "kokuhaku". It is separate from the numbered "kano" clips that
    /// GetRandVoiceKano picks among.
    /// </summary>
    public AudioClip GetVoiceKano(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null) {
            return null;
        }
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>("kokuhaku");
    }

    /// <summary>
    /// Loads the fixed-name "sayonara" clip from the preloaded voice bundle. It adds no reference.
    /// </summary>
    public AudioClip GetVoiceSayo(string strname)
    {
        if (string.IsNullOrEmpty(strname)) {
            return null;
        }
        if (assetRefVoiceDic[strname].assetBundle == null) {
            return null;
        }
        return assetRefVoiceDic[strname].assetBundle.LoadAsset<AudioClip>("sayonara");
    }

    /// <summary>
    /// Applies the two-check grace period to voice bundles. Entries with no bundle, recorded for
    /// missing files, still get a count, and they are removed the same way.
    /// </summary>
    public void CheckAssetVoice()
    {
        if (assetRefVoiceDic == null) {
            assetRefVoiceDic = new Dictionary<string, KVAssetVoiceRef>();
        }

        List<string> removelist = null;
        foreach (KeyValuePair<string, KVAssetVoiceRef> entry in assetRefVoiceDic) {
            if (string.IsNullOrEmpty(entry.Key)) {
                continue;
            }
            
            if (entry.Value == null) {
                if (removelist == null) {
                    removelist = new List<string>();
                }
                removelist.Add(entry.Key);
                continue;
            }

            if (entry.Value.iRef == 0) {
                entry.Value.iCheck++;
                if (entry.Value.iCheck > 1) {
                    if (removelist == null) {
                        removelist = new List<string>();
                    }
                    removelist.Add(entry.Key);
                }
            }
        }

        if (removelist != null) {
            StartCoroutine(UnloadUnusedAssetVoice(removelist));
        }
    }

    /// <summary>
    /// Unloads the queued voice bundles a frame later. Removing the entry also discards its battle
    /// and kano counts.
    /// </summary>
    private IEnumerator UnloadUnusedAssetVoice(List<string> removelist)
    {
        yield return null;

        while (bUnloadVoice) {
            yield return null;
        }

        bUnloadVoice = true;
        if (removelist != null) {
            if (assetRefVoiceDic != null) {
                for (int i = 0; i < removelist.Count; i++) {
                    if (string.IsNullOrEmpty(removelist[i])) {
                        continue;
                    }

                    // The count is read again here, so a voice preloaded during the wait survives.
                    if (assetRefVoiceDic.ContainsKey(removelist[i]) && assetRefVoiceDic[removelist[i]].iRef == 0) {
                        if (assetRefVoiceDic[removelist[i]].assetBundle != null) {
                            assetRefVoiceDic[removelist[i]].assetBundle.Unload(true);
                        }
                        assetRefVoiceDic.Remove(removelist[i]);
                    }
                }
            }
        }
        bUnloadVoice = false;
    }

    
    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // LoopData
    private void UnloadBGMForce()
    {
        // Drops every BGM bundle and its IntroloopAudio, whatever the counts, and clears
        // bUnloadBGM.
        ilaBGMDic = null;

        if (assetRefBGMDic != null) {
            foreach (KeyValuePair<string, KVAssetRef> entry in assetRefBGMDic) {
                if (entry.Value != null) {
                    if (entry.Value.assetBundle != null) {
                        entry.Value.assetBundle.Unload(true);
                        entry.Value.assetBundle = null;
                    }
                }
            }
            assetRefBGMDic = null;
        }
        bUnloadBGM = false;
    }
    /// <summary>
    /// Only lowers the BGM count. CheckAssetBGM frees the bundle later.
    /// </summary>
    public void UnloadAssetBGM(string strname)
    {
        if (assetRefBGMDic == null) {
            return;
        }

        if (assetRefBGMDic.ContainsKey(strname)) {
            assetRefBGMDic[strname].iRef--;
        }
    }
    /// <summary>
    /// Adds one reference for a BGM bundle. Here the IntroloopAudio asset is looked up under the
    /// same name as the bundle itself.
    /// </summary>
    private void LoadAssetBGM(string strname)
    {
        if (assetRefBGMDic == null) {
            assetRefBGMDic = new Dictionary<string, KVAssetRef>();
            ilaBGMDic = new Dictionary<string, IntroloopAudio>();
        }

        if (assetRefBGMDic.ContainsKey(strname)) {
            assetRefBGMDic[strname].iRef++;
            assetRefBGMDic[strname].iCheck = 0;
        } else {
            KVAssetRef kv = new KVAssetRef();
            kv.iRef++;
            // For a name "x", this builds persistentDataPath + "/AssetBundles/bgm/x.unity3d". A
            // missing file records nothing.
            string putch = Application.persistentDataPath + "/AssetBundles/" + string.Format("{0}.unity3d", "bgm/" + strname);
            if (File.Exists(putch)) {
                kv.assetBundle = AssetBundle.LoadFromFile(putch);
                assetRefBGMDic.Add(strname, kv);

                ilaBGMDic.Add(strname, assetRefBGMDic[strname].assetBundle.LoadAsset<IntroloopAudio>(strname));
            }
        }
    }
    /// <summary>
    /// Each call takes a BGM reference, so it needs a matching UnloadAssetBGM. The returned asset
    /// is destroyed once the bundle is unloaded.
    /// </summary>
    public IntroloopAudio GetLoopBGM(string strname)
    {
        LoadAssetBGM(strname);
        return ilaBGMDic[strname];
    }
    /// <summary>
    /// Uses the same two-check grace period. The bundle and its IntroloopAudio entry go a frame or
    /// more later, if the name is still unused then.
    /// </summary>
    public void CheckAssetBGM()
    {
        if (assetRefBGMDic == null) {
            assetRefBGMDic = new Dictionary<string, KVAssetRef>();
            ilaBGMDic = new Dictionary<string, IntroloopAudio>();
        }

        List<string> removelist = null;
        foreach (KeyValuePair<string, KVAssetRef> entry in assetRefBGMDic) {
            if (string.IsNullOrEmpty(entry.Key)) {
                continue;
            }
            
            if (entry.Value == null) {
                if (removelist == null) {
                    removelist = new List<string>();
                }
                removelist.Add(entry.Key);
                continue;
            }

            if (entry.Value.iRef == 0) {
                entry.Value.iCheck++;
                if (entry.Value.iCheck > 1) {
                    if (removelist == null) {
                        removelist = new List<string>();
                    }
                    removelist.Add(entry.Key);
                }
            }
        }

        if (removelist != null) {
            StartCoroutine(UnloadUnusedAssetBGM(removelist));
        }
    }

    /// <summary>
    /// Unloads the queued BGM bundles a frame later, serialised by bUnloadBGM. Any name whose count
    /// has risen again in the meantime is skipped.
    /// </summary>
    private IEnumerator UnloadUnusedAssetBGM(List<string> removelist)
    {
        yield return null;

        while (bUnloadBGM) {
            yield return null;
        }

        bUnloadBGM = true;
        if (removelist != null) {
            if (assetRefBGMDic != null) {
                for (int i = 0; i < removelist.Count; i++) {
                    if (string.IsNullOrEmpty(removelist[i])) {
                        continue;
                    }

                    // The name is removed from both BGM dictionaries together, only while its
                    // count is still 0.
                    if (assetRefBGMDic.ContainsKey(removelist[i]) && assetRefBGMDic[removelist[i]].iRef == 0) {
                        if (assetRefBGMDic[removelist[i]].assetBundle != null) {
                            assetRefBGMDic[removelist[i]].assetBundle.Unload(true);
                        }
                        assetRefBGMDic.Remove(removelist[i]);
                        ilaBGMDic.Remove(removelist[i]);
                    }
                }
            }
        }
        bUnloadBGM = false;
    }


    //-------------------------------------------------------------------
    //-------------------------------------------------------------------
    // token

    public void RefreshUserToken()
    {
        // iRefreshUserToken works as a status that callers can poll. It is -1 while pending, 0 on
        // success, 1 when offline, 2 when canceled, 3 on an error and 9 for any other outcome.
        iRefreshUserToken = -1;
        // With no network, the request is not attempted at all, and the status is set to 1 right
        // away.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            {
                iRefreshUserToken = 1;
                Debug.Log ("RefreshUserToken - 1");
                return;
            }
        }

        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        FirebaseUser user = auth.CurrentUser;
        // Without a signed-in user, no request is made, and the status stays -1.
        if (user != null && !string.IsNullOrEmpty(user.UserId)) {
            // TokenAsync(true) asks Firebase for a freshly issued ID token and not a cached one.
            // The continuation runs when the task ends, after this method has returned, so the
            // fields below are filled in later.
            user.TokenAsync(true).ContinueWith(
            tasktoken => {
                if (tasktoken.IsCompleted && !tasktoken.IsFaulted && !tasktoken.IsCanceled) {
                    // The token and the user id are stored before the status becomes 0, so a
                    // caller that sees 0 can read both.
                    strAccessToken = tasktoken.Result;
                    strUserToken = user.UserId;
                    iRefreshUserToken = 0;
                } else {
                    if(tasktoken.IsCanceled) {
                        Debug.Log ("RefreshUserToken - 2 TokenAsync was canceled.");
                        iRefreshUserToken = 2;
                    } else if (tasktoken.IsFaulted) {
                        Debug.Log ("RefreshUserToken - 3 TokenAsync encountered an error: " + tasktoken.Exception);
                        iRefreshUserToken = 3;
                    } else {
                        iRefreshUserToken = 9;
                        Debug.Log ("RefreshUserToken - 9");
                    }
                }
            });
        }
    }

    /// <summary>
    /// Sets the credentials directly, without Firebase, and marks the token as ready, just as a
    /// successful refresh would.
    /// </summary>
    public void SetUserToken(string userid, string accesstoken)
    {
        strUserToken = userid;
        strAccessToken = accesstoken;
        iRefreshUserToken = 0;
    }

    /// <summary>
    /// Returns the user id stored by the last successful refresh or SetUserToken call.
    /// </summary>
    public string GetUserToken()
    {
        return strUserToken;
    }

    /// <summary>
    /// Returns the access token stored by the last successful refresh or SetUserToken call.
    /// </summary>
    public string GetAccessToken()
    {
        return strAccessToken;
    }
}
