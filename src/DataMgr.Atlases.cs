/*
 * Loads UI atlases, sprites, Spine skeleton data, animator controllers and audio clips on demand
 * from asset bundle files under Application.persistentDataPath/AssetBundles, and caches them in
 * fields of this MonoBehaviour. Most public getters return the cached object when it is set;
 * otherwise they call a private Load method, which opens the bundle with AssetBundle.LoadFromFile
 * when the file exists and then reads the wanted asset. The fixed-name groups keep their bundle
 * open after loading. The name-keyed groups (index, index background, illustration, kano, bg) hold
 * one bundle at a time and unload the held one before opening another. Each Unload...Force method
 * unloads its bundle with Unload(true), which also destroys objects loaded from it, and nulls the
 * bundle field, so callers must drop references they got from the getters.
 */
using UnityEngine;
using System;
using System.IO;

public partial class DataMgr : MonoBehaviour
{
    /// <summary>
    /// Bundle opened from charicon.unity3d. It stays open while the atlas is in use because
    /// Unload(true) on it would destroy the atlas loaded from it.
    /// </summary>
    private AssetBundle assetBundleCharIcon = null;
    /// <summary>
    /// Cached atlas. It is null before the first successful load and after UnloadCharIconForce.
    /// </summary>
    private UIAtlas atlasCharIcon = null;
    /// <summary>
    /// Builds the path &lt;persistentDataPath&gt;/AssetBundles/charicon.unity3d. The bundle is
    /// opened only when none is held and the file exists. With a missing file both fields stay
    /// null, the getter returns null and the next call tries again.
    /// </summary>
    private void LoadCharIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "charicon");
        if (assetBundleCharIcon == null && File.Exists(szPath) == true)
        {
            assetBundleCharIcon = AssetBundle.LoadFromFile(szPath);
            // The atlas lives on a prefab inside the bundle. If that prefab is absent the method
            // returns with atlasCharIcon still null.
            GameObject m_goA = assetBundleCharIcon.LoadAsset<GameObject>("charicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasCharIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Returns the cached atlas, or runs LoadCharIcon and returns whatever it set. The result is
    /// null when the file or the charicon_atlas prefab is missing, so callers must check it.
    /// </summary>
    public UIAtlas GetAtlasCharIcon()
    {
        if (atlasCharIcon != null)
        {
            return atlasCharIcon;
        }
        else
        {
            LoadCharIcon();
            return atlasCharIcon;
        }
    }
    /// <summary>
    /// Nulls the atlas first so the getter no longer returns it. Unload(true) destroys the atlas
    /// and its textures, and nulling the bundle field lets the next GetAtlasCharIcon open the file
    /// again.
    /// </summary>
    private void UnloadCharIconForce()
    {
        atlasCharIcon = null;
        if (assetBundleCharIcon != null)
        {
            assetBundleCharIcon.Unload(true);
            assetBundleCharIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for charhexicon.unity3d, kept by the same open-once pattern as the charicon
    /// pair.
    /// </summary>
    private AssetBundle assetBundleCharHexIcon = null;
    private UIAtlas atlasCharHexIcon = null;
    /// <summary>
    /// Same flow as LoadCharIcon, reading the charhexicon_atlas prefab.
    /// </summary>
    private void LoadCharHexIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "charhexicon");
        if (assetBundleCharHexIcon == null && File.Exists(szPath) == true)
        {
            assetBundleCharHexIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleCharHexIcon.LoadAsset<GameObject>("charhexicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasCharHexIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Returns the cached hex atlas or loads it. Null means the file or prefab is missing.
    /// </summary>
    public UIAtlas GetAtlasCharHexIcon()
    {
        if (atlasCharHexIcon != null)
        {
            return atlasCharHexIcon;
        }
        else
        {
            LoadCharHexIcon();
            return atlasCharHexIcon;
        }
    }
    /// <summary>
    /// Drops the atlas and closes its bundle so the next request reopens the file.
    /// </summary>
    private void UnloadCharHexIconForce()
    {
        atlasCharHexIcon = null;
        if (assetBundleCharHexIcon != null)
        {
            assetBundleCharHexIcon.Unload(true);
            assetBundleCharHexIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for bootyicon.unity3d.
    /// </summary>
    private AssetBundle assetBundleBootyIcon = null;
    private UIAtlas atlasBootyIcon = null;
    /// <summary>
    /// Same open-once flow, reading the bootyicon_atlas prefab.
    /// </summary>
    private void LoadBootyIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "bootyicon");
        if (assetBundleBootyIcon == null && File.Exists(szPath) == true)
        {
            assetBundleBootyIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleBootyIcon.LoadAsset<GameObject>("bootyicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasBootyIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load; a null result means nothing could be loaded.
    /// </summary>
    public UIAtlas GetAtlasBootyIcon()
    {
        if (atlasBootyIcon != null)
        {
            return atlasBootyIcon;
        }
        else
        {
            LoadBootyIcon();
            return atlasBootyIcon;
        }
    }
    /// <summary>
    /// Clears the atlas and unloads its bundle, destroying objects loaded from it.
    /// </summary>
    private void UnloadBootyIconForce()
    {
        atlasBootyIcon = null;
        if (assetBundleBootyIcon != null)
        {
            assetBundleBootyIcon.Unload(true);
            assetBundleBootyIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for gearicon.unity3d.
    /// </summary>
    private AssetBundle assetBundleGearIcon = null;
    private UIAtlas atlasGearIcon = null;
    /// <summary>
    /// Same open-once flow, reading the gearicon_atlas prefab.
    /// </summary>
    private void LoadGearIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "gearicon");
        if (assetBundleGearIcon == null && File.Exists(szPath) == true)
        {
            assetBundleGearIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleGearIcon.LoadAsset<GameObject>("gearicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasGearIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadGearIcon.
    /// </summary>
    public UIAtlas GetAtlasGearIcon()
    {
        if (atlasGearIcon != null)
        {
            return atlasGearIcon;
        }
        else
        {
            LoadGearIcon();
            return atlasGearIcon;
        }
    }
    /// <summary>
    /// Clears the gear atlas and unloads its bundle so it can be reopened later.
    /// </summary>
    private void UnloadGearIconForce()
    {
        atlasGearIcon = null;
        if (assetBundleGearIcon != null)
        {
            assetBundleGearIcon.Unload(true);
            assetBundleGearIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for shopicon.unity3d.
    /// </summary>
    private AssetBundle assetBundleShopIcon = null;
    private UIAtlas atlasShopIcon = null;
    /// <summary>
    /// Same open-once flow, reading the shopicon_atlas prefab.
    /// </summary>
    private void LoadShopIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "shopicon");
        if (assetBundleShopIcon == null && File.Exists(szPath) == true)
        {
            assetBundleShopIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleShopIcon.LoadAsset<GameObject>("shopicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasShopIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadShopIcon.
    /// </summary>
    public UIAtlas GetAtlasShopIcon()
    {
        if (atlasShopIcon != null)
        {
            return atlasShopIcon;
        }
        else
        {
            LoadShopIcon();
            return atlasShopIcon;
        }
    }
    /// <summary>
    /// Clears the shop atlas and unloads its bundle.
    /// </summary>
    private void UnloadShopIconForce()
    {
        atlasShopIcon = null;
        if (assetBundleShopIcon != null)
        {
            assetBundleShopIcon.Unload(true);
            assetBundleShopIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for questicon.unity3d.
    /// </summary>
    private AssetBundle assetBundleQuestIcon = null;
    private UIAtlas atlasQuestIcon = null;
    /// <summary>
    /// Same open-once flow, reading the questicon_atlas prefab.
    /// </summary>
    private void LoadQuestIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "questicon");
        if (assetBundleQuestIcon == null && File.Exists(szPath) == true)
        {
            assetBundleQuestIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleQuestIcon.LoadAsset<GameObject>("questicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasQuestIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadQuestIcon.
    /// </summary>
    public UIAtlas GetAtlasQuestIcon()
    {
        if (atlasQuestIcon != null)
        {
            return atlasQuestIcon;
        }
        else
        {
            LoadQuestIcon();
            return atlasQuestIcon;
        }
    }
    /// <summary>
    /// Clears the quest atlas and unloads its bundle.
    /// </summary>
    private void UnloadQuestIconForce()
    {
        atlasQuestIcon = null;
        if (assetBundleQuestIcon != null)
        {
            assetBundleQuestIcon.Unload(true);
            assetBundleQuestIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for dgicon.unity3d.
    /// </summary>
    private AssetBundle assetBundleDgIcon = null;
    private UIAtlas atlasDgIcon = null;
    /// <summary>
    /// Same open-once flow, reading the dgicon_atlas prefab.
    /// </summary>
    private void LoadDgIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "dgicon");
        if (assetBundleDgIcon == null && File.Exists(szPath) == true)
        {
            assetBundleDgIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleDgIcon.LoadAsset<GameObject>("dgicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasDgIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadDgIcon.
    /// </summary>
    public UIAtlas GetAtlasDgIcon()
    {
        if (atlasDgIcon != null)
        {
            return atlasDgIcon;
        }
        else
        {
            LoadDgIcon();
            return atlasDgIcon;
        }
    }
    /// <summary>
    /// Clears the atlas and unloads the dgicon bundle.
    /// </summary>
    private void UnloadDgIconForce()
    {
        atlasDgIcon = null;
        if (assetBundleDgIcon != null)
        {
            assetBundleDgIcon.Unload(true);
            assetBundleDgIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for skillicon.unity3d.
    /// </summary>
    private AssetBundle assetBundleSkillIcon = null;
    private UIAtlas atlasSkillIcon = null;
    /// <summary>
    /// Same open-once flow, reading the skillicon_atlas prefab.
    /// </summary>
    private void LoadSkillIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "skillicon");
        if (assetBundleSkillIcon == null && File.Exists(szPath) == true)
        {
            assetBundleSkillIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleSkillIcon.LoadAsset<GameObject>("skillicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasSkillIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadSkillIcon.
    /// </summary>
    public UIAtlas GetAtlasSkillIcon()
    {
        if (atlasSkillIcon != null)
        {
            return atlasSkillIcon;
        }
        else
        {
            LoadSkillIcon();
            return atlasSkillIcon;
        }
    }
    /// <summary>
    /// Clears the skill atlas and unloads its bundle.
    /// </summary>
    private void UnloadSkillIconForce()
    {
        atlasSkillIcon = null;
        if (assetBundleSkillIcon != null)
        {
            assetBundleSkillIcon.Unload(true);
            assetBundleSkillIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for oskillicon.unity3d, kept apart from the skillicon pair.
    /// </summary>
    private AssetBundle assetBundleOSkillIcon = null;
    private UIAtlas atlasOSkillIcon = null;
    /// <summary>
    /// Same open-once flow, reading the oskillicon_atlas prefab.
    /// </summary>
    private void LoadOSkillIcon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "oskillicon");
        if (assetBundleOSkillIcon == null && File.Exists(szPath) == true)
        {
            assetBundleOSkillIcon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleOSkillIcon.LoadAsset<GameObject>("oskillicon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasOSkillIcon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadOSkillIcon.
    /// </summary>
    public UIAtlas GetAtlasOSkillIcon()
    {
        if (atlasOSkillIcon != null)
        {
            return atlasOSkillIcon;
        }
        else
        {
            LoadOSkillIcon();
            return atlasOSkillIcon;
        }
    }
    /// <summary>
    /// Clears the atlas and unloads the oskillicon bundle.
    /// </summary>
    private void UnloadOSkillIconForce()
    {
        atlasOSkillIcon = null;
        if (assetBundleOSkillIcon != null)
        {
            assetBundleOSkillIcon.Unload(true);
            assetBundleOSkillIcon = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for bannerimg.unity3d.
    /// </summary>
    private AssetBundle assetBundleBannerImg = null;
    private UIAtlas atlasBannerImg = null;
    /// <summary>
    /// Same open-once flow, reading the bannerimg_atlas prefab.
    /// </summary>
    private void LoadBannerImg()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "bannerimg");
        if (assetBundleBannerImg == null && File.Exists(szPath) == true)
        {
            assetBundleBannerImg = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleBannerImg.LoadAsset<GameObject>("bannerimg_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasBannerImg = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadBannerImg.
    /// </summary>
    public UIAtlas GetAtlasBannerImg()
    {
        if (atlasBannerImg != null)
        {
            return atlasBannerImg;
        }
        else
        {
            LoadBannerImg();
            return atlasBannerImg;
        }
    }
    /// <summary>
    /// Clears the banner image atlas and unloads its bundle.
    /// </summary>
    private void UnloadBannerImgForce()
    {
        atlasBannerImg = null;
        if (assetBundleBannerImg != null)
        {
            assetBundleBannerImg.Unload(true);
            assetBundleBannerImg = null;
        }
    }

    /// <summary>
    /// Bundle and atlas for bannershop.unity3d.
    /// </summary>
    private AssetBundle assetBundleBannerShop = null;
    private UIAtlas atlasBannerShop = null;
    /// <summary>
    /// Same open-once flow, reading the bannershop_atlas prefab.
    /// </summary>
    private void LoadBannerShop()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "bannershop");
        if (assetBundleBannerShop == null && File.Exists(szPath) == true)
        {
            assetBundleBannerShop = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleBannerShop.LoadAsset<GameObject>("bannershop_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasBannerShop = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadBannerShop.
    /// </summary>
    public UIAtlas GetAtlasBannerShop()
    {
        if (atlasBannerShop != null)
        {
            return atlasBannerShop;
        }
        else
        {
            LoadBannerShop();
            return atlasBannerShop;
        }
    }
    /// <summary>
    /// Clears the banner shop atlas and unloads its bundle.
    /// </summary>
    private void UnloadBannerShopForce()
    {
        atlasBannerShop = null;
        if (assetBundleBannerShop != null)
        {
            assetBundleBannerShop.Unload(true);
            assetBundleBannerShop = null;
        }
    }


    /// <summary>
    /// Bundle and atlas for popupinfo.unity3d.
    /// </summary>
    private AssetBundle assetBundlePopupInfo = null;
    private UIAtlas atlasPopupInfo = null;
    /// <summary>
    /// Same open-once flow, reading the popupinfo_atlas prefab.
    /// </summary>
    private void LoadPopupInfo()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "popupinfo");
        if (assetBundlePopupInfo == null && File.Exists(szPath) == true)
        {
            assetBundlePopupInfo = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundlePopupInfo.LoadAsset<GameObject>("popupinfo_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasPopupInfo = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadPopupInfo.
    /// </summary>
    public UIAtlas GetAtlasPopupInfo()
    {
        if (atlasPopupInfo != null)
        {
            return atlasPopupInfo;
        }
        else
        {
            LoadPopupInfo();
            return atlasPopupInfo;
        }
    }
    /// <summary>
    /// Clears the popup atlas and unloads its bundle.
    /// </summary>
    private void UnloadPopupInfoForce()
    {
        atlasPopupInfo = null;
        if (assetBundlePopupInfo != null)
        {
            assetBundlePopupInfo.Unload(true);
            assetBundlePopupInfo = null;
        }
    }


    /// <summary>
    /// Bundle and atlas for evdungeon.unity3d.
    /// </summary>
    private AssetBundle assetBundleEvDungeon = null;
    private UIAtlas atlasEvDungeon = null;
    /// <summary>
    /// Same open-once flow, reading the evdungeon_atlas prefab.
    /// </summary>
    private void LoadEvDungeon()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "evdungeon");
        if (assetBundleEvDungeon == null && File.Exists(szPath) == true)
        {
            assetBundleEvDungeon = AssetBundle.LoadFromFile(szPath);
            GameObject m_goA = assetBundleEvDungeon.LoadAsset<GameObject>("evdungeon_atlas");
            if (m_goA == null)
            {
                return;
            }
            atlasEvDungeon = m_goA.GetComponent<UIAtlas>();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Cached atlas or a fresh load through LoadEvDungeon.
    /// </summary>
    public UIAtlas GetAtlasEvDungeon()
    {
        if (atlasEvDungeon != null)
        {
            return atlasEvDungeon;
        }
        else
        {
            LoadEvDungeon();
            return atlasEvDungeon;
        }
    }
    /// <summary>
    /// Clears the atlas and unloads the evdungeon bundle.
    /// </summary>
    private void UnloadEvDungeonForce()
    {
        atlasEvDungeon = null;
        if (assetBundleEvDungeon != null)
        {
            assetBundleEvDungeon.Unload(true);
            assetBundleEvDungeon = null;
        }
    }

    /// <summary>
    /// Skeleton data read from the index bundle that is currently held. It belongs to whichever
    /// name was last loaded.
    /// </summary>
    private Spine.Unity.SkeletonDataAsset skIndex;
    private AssetBundle assetBundleIndex = null;
    /// <summary>
    /// Unloads any held index bundle first, so at most one is open at a time; an empty name then
    /// returns with none held. For strname "hero" the file is
    /// &lt;persistentDataPath&gt;/AssetBundles/index/hero.unity3d.
    /// </summary>
    private void LoadIndex(string strname)
    {
        if (assetBundleIndex != null)
        {
            assetBundleIndex.Unload(true);
            assetBundleIndex = null;
        }
        if (string.IsNullOrEmpty(strname))
            return;
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "index/" + strname);
        if (assetBundleIndex == null && File.Exists(szPath) == true)
        {
            assetBundleIndex = AssetBundle.LoadFromFile(szPath);
            // The asset name is formed by passing strname and "_SkeletonData" to the shared
            // StringMgr.
            skIndex = assetBundleIndex.LoadAsset<Spine.Unity.SkeletonDataAsset>(Singleton<StringMgr>.Instance.CombineAllString(strname, "_SkeletonData"));
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Reuses skIndex only when the held bundle's name equals "index/" + strname. Asking for "b"
    /// after "a" therefore unloads a's bundle and loads b's.
    /// </summary>
    public Spine.Unity.SkeletonDataAsset GetSkDataIndex(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return null;
        if (assetBundleIndex != null && assetBundleIndex.name.Equals("index/" + strname) && skIndex != null)
        {
            return skIndex;
        }
        else
        {
            LoadIndex(strname);
            return skIndex;
        }
    }// SkeletonDataAsset

    /// <summary>
    /// Reads a clip named strsubname from whatever index bundle is held, without loading one.
    /// GetSkDataIndex must have opened the wanted bundle first. strname is only checked for being
    /// non-empty.
    /// </summary>
    public AudioClip GetVoiceIndex(string strname, string strsubname)
    {
        if (string.IsNullOrEmpty(strname) || string.IsNullOrEmpty(strsubname))
            return null;
        if (assetBundleIndex == null)
            return null;

        return assetBundleIndex.LoadAsset<AudioClip>(strsubname);
    }
    /// <summary>
    /// Clears the skeleton reference and closes the bundle. Unload(true) also destroys clips
    /// previously returned by GetVoiceIndex.
    /// </summary>
    private void UnloadIndexForce()
    {
        skIndex = null;
        if (assetBundleIndex != null)
        {
            assetBundleIndex.Unload(true);
            assetBundleIndex = null;
        }
    }

    /// <summary>
    /// First sprite of the backimg asset in the held indexbg bundle.
    /// </summary>
    private Sprite sprIndexBack;
    private AssetBundle assetBundleIndexBG = null;
    /// <summary>
    /// Same replace-then-load flow as LoadIndex, using files under AssetBundles/indexbg/.
    /// </summary>
    private void LoadIndexBG(string strname)
    {
        if (assetBundleIndexBG != null)
        {
            assetBundleIndexBG.Unload(true);
            assetBundleIndexBG = null;
        }
        if (string.IsNullOrEmpty(strname))
            return;
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "indexbg/" + strname);
        if (assetBundleIndexBG == null && File.Exists(szPath) == true)
        {
            assetBundleIndexBG = AssetBundle.LoadFromFile(szPath);
            // Loading with sub-assets yields the sprites cut from the backimg texture, and the
            // first one is kept.
            Sprite[] sprtsIndexBack = assetBundleIndexBG.LoadAssetWithSubAssets<Sprite>("backimg");
            sprIndexBack = sprtsIndexBack[0];
            // Asks Unity to release assets left unreferenced once the earlier bundle was unloaded.
            Resources.UnloadUnusedAssets();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Returns the cached sprite only when the held bundle's name matches "indexbg/" + strname and
    /// the sprite is set. Otherwise it reloads through LoadIndexBG.
    /// </summary>
    public Sprite GetIndexBG(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return null;
        if (assetBundleIndexBG != null && assetBundleIndexBG.name.Equals("indexbg/" + strname) && sprIndexBack != null)
        {
            return sprIndexBack;
        }
        else
        {
            LoadIndexBG(strname);
            return sprIndexBack;
        }
    }
    /// <summary>
    /// Clears the sprite and unloads the background bundle, mirroring UnloadIndexForce.
    /// </summary>
    private void UnloadIndexBGForce()
    {
        sprIndexBack = null;
        if (assetBundleIndexBG != null)
        {
            assetBundleIndexBG.Unload(true);
            assetBundleIndexBG = null;
        }
    }

    private string strCharIllustName;
    /// <summary>
    /// Held illustration bundle. Sprites are not cached; each request loads the sprite from the
    /// bundle again.
    /// </summary>
    private AssetBundle assetBundleCharIllust = null;
    /// <summary>
    /// Closes any held illustration bundle, then opens AssetBundles/illust/&lt;strname&gt;.unity3d
    /// if it exists. With an empty name or a missing file no bundle is held afterwards.
    /// </summary>
    private void LoadCharIllust(string strname)
    {
        if (assetBundleCharIllust != null)
        {
            assetBundleCharIllust.Unload(true);
            assetBundleCharIllust = null;
        }
        if (string.IsNullOrEmpty(strname))
            return;
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "illust/" + strname);
        if (assetBundleCharIllust == null && File.Exists(szPath) == true)
        {
            strCharIllustName = null;
            assetBundleCharIllust = AssetBundle.LoadFromFile(szPath);
        }
        else
        {
            return;
        }
    }
    public Sprite GetSpriteCharIllust(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return null;
        // The bundle matches when its name is "illust/" + strname. The sprite inside carries the
        // same name as strname.
        if (assetBundleCharIllust != null && assetBundleCharIllust.name.Equals("illust/" + strname))
        {
            return assetBundleCharIllust.LoadAsset<Sprite>(strname);
        }
        else
        {
            LoadCharIllust(strname);
            // LoadCharIllust leaves the field null when nothing was opened, so this guard returns
            // null rather than calling LoadAsset on null.
            if (assetBundleCharIllust == null)
                return null;
            return assetBundleCharIllust.LoadAsset<Sprite>(strname);
        }
    }
    /// <summary>
    /// Unloads only when the held bundle matches strname, then asks Unity to free assets that are
    /// no longer referenced.
    /// </summary>
    public void UnloadCharIllust(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return;
        if (assetBundleCharIllust != null && assetBundleCharIllust.name.Equals("illust/" + strname))
        {
            assetBundleCharIllust.Unload(true);
            Resources.UnloadUnusedAssets();
        }
    }
    /// <summary>
    /// Unloads whichever illustration bundle is held, whatever its name.
    /// </summary>
    public void UnloadCharIllustForce()
    {
        if (assetBundleCharIllust != null)
        {
            assetBundleCharIllust.Unload(true);
            assetBundleCharIllust = null;
        }
    }


    /// <summary>
    /// First sprite of the kanobg asset from kanobg.unity3d.
    /// </summary>
    private Sprite sprKanoBG;
    private AssetBundle assetBundleKanoBG = null;
    /// <summary>
    /// The file name is fixed. Any held bundle is still unloaded first, so each call reopens the
    /// file.
    /// </summary>
    private void LoadKanoBG()
    {
        if (assetBundleKanoBG != null)
        {
            assetBundleKanoBG.Unload(true);
            assetBundleKanoBG = null;
        }
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "kanobg");
        if (assetBundleKanoBG == null && File.Exists(szPath) == true)
        {
            assetBundleKanoBG = AssetBundle.LoadFromFile(szPath);
            Sprite[] sprtsKanoBG = assetBundleKanoBG.LoadAssetWithSubAssets<Sprite>("kanobg");
            sprKanoBG = sprtsKanoBG[0];
            Resources.UnloadUnusedAssets();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Loads only while no sprite is cached, so the bundle is normally opened once until
    /// UnloadKanoBGForce clears the sprite.
    /// </summary>
    public Sprite GetBGKano()
    {
        if (sprKanoBG != null)
        {
            return sprKanoBG;
        }
        else
        {
            LoadKanoBG();
            return sprKanoBG;
        }
    }
    /// <summary>
    /// Clears the sprite and closes the bundle, so the next GetBGKano reopens the file.
    /// </summary>
    private void UnloadKanoBGForce()
    {
        sprKanoBG = null;
        if (assetBundleKanoBG != null)
        {
            assetBundleKanoBG.Unload(true);
            assetBundleKanoBG = null;
        }
    }

    /// <summary>
    /// First sprite of the sayobg asset from sayobg.unity3d, handled like the kano background.
    /// </summary>
    private Sprite sprSayoBG;
    private AssetBundle assetBundleSayoBG = null;
    /// <summary>
    /// Unloads any held bundle, then reopens sayobg.unity3d and keeps its first sprite.
    /// </summary>
    private void LoadSayoBG()
    {
        if (assetBundleSayoBG != null)
        {
            assetBundleSayoBG.Unload(true);
            assetBundleSayoBG = null;
        }
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "sayobg");
        if (assetBundleSayoBG == null && File.Exists(szPath) == true)
        {
            assetBundleSayoBG = AssetBundle.LoadFromFile(szPath);
            Sprite[] sprtsSayoBG = assetBundleSayoBG.LoadAssetWithSubAssets<Sprite>("sayobg");
            sprSayoBG = sprtsSayoBG[0];
            Resources.UnloadUnusedAssets();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Loads only while no sprite is cached.
    /// </summary>
    public Sprite GetBGSayo()
    {
        if (sprSayoBG != null)
        {
            return sprSayoBG;
        }
        else
        {
            LoadSayoBG();
            return sprSayoBG;
        }
    }
    /// <summary>
    /// Clears the sprite and closes the sayobg bundle.
    /// </summary>
    private void UnloadSayoBGForce()
    {
        sprSayoBG = null;
        if (assetBundleSayoBG != null)
        {
            assetBundleSayoBG.Unload(true);
            assetBundleSayoBG = null;
        }
    }
    /// <summary>
    /// Unloads both background bundles with Unload(true), which destroys the sprites taken from
    /// them.
    /// </summary>
    public void UnloadKanoSayoBG()
    {
        if (assetBundleKanoBG != null)
        {
            assetBundleKanoBG.Unload(true);
        }
        if (assetBundleSayoBG != null)
        {
            assetBundleSayoBG.Unload(true);
        }
    }

    /// <summary>
    /// Sprite named "0" inside the kano bundle's asset.
    /// </summary>
    private Sprite sprKano;
    /// <summary>
    /// Sprite named "1" inside the same asset.
    /// </summary>
    private Sprite sprSayo;
    private string strKanoName;
    private AssetBundle assetBundleKano =null;
    /// <summary>
    /// Replaces any held kano bundle. It then opens AssetBundles/kano/&lt;strname&gt;.unity3d and
    /// reads the sub-sprites of the asset named strname.
    /// </summary>
    private void LoadKano(string strname)
    {
        if (assetBundleKano != null)
        {
            assetBundleKano.Unload(true);
            assetBundleKano = null;
        }
        if (string.IsNullOrEmpty(strname))
            return;
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "kano/" + strname);
        if (assetBundleKano == null && File.Exists(szPath) == true)
        {
            strKanoName = null;
            assetBundleKano = AssetBundle.LoadFromFile(szPath);
            Sprite[] sprtsKano = assetBundleKano.LoadAssetWithSubAssets<Sprite>(strname);
            // Sorts the sub-sprites by name. Sprites "0" and "1" fill sprKano and sprSayo; other
            // names are ignored, and a name that is missing leaves its field unchanged.
            for (int i = 0; i < sprtsKano.Length; i++)
            {
                if (sprtsKano[i].name.Equals("0"))
                {
                    sprKano = sprtsKano[i];
                }
                else if (sprtsKano[i].name.Equals("1"))
                {
                    sprSayo = sprtsKano[i];
                }
            }
            Resources.UnloadUnusedAssets();
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// A cache hit needs the held bundle to match "kano/" + strname and sprKano to be set.
    /// Otherwise the whole bundle is reloaded, which also refreshes sprSayo.
    /// </summary>
    public Sprite GetImgKano(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return null;
        if (assetBundleKano != null && assetBundleKano.name.Equals("kano/" + strname) && sprKano != null)
        {
            return sprKano;
        }
        else
        {
            LoadKano(strname);
            return sprKano;
        }
    }
    /// <summary>
    /// Mirrors GetImgKano for sprite "1". Calling both getters with the same name opens the bundle
    /// only once.
    /// </summary>
    public Sprite GetImgSayo(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return null;
        if (assetBundleKano != null && assetBundleKano.name.Equals("kano/" + strname) && sprSayo != null)
        {
            return sprSayo;
        }
        else
        {
            LoadKano(strname);
            return sprSayo;
        }
    }
    /// <summary>
    /// Unloads the bundle, drops both sprite references and asks Unity to release unused assets.
    /// </summary>
    public void UnloadKano()
    {
        if (assetBundleKano != null)
        {
            assetBundleKano.Unload(true);
        }
        if (sprKano != null)
        {
            sprKano = null;
        }
        if (sprSayo != null)
        {
            sprSayo = null;
        }
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Clears both sprites, unloads the bundle and nulls its field.
    /// </summary>
    private void UnloadKanoForce()
    {
        sprKano = null;
        sprSayo = null;
        if (assetBundleKano != null)
        {
            assetBundleKano.Unload(true);
            assetBundleKano = null;
        }
    }

    private string strBGName;
    /// <summary>
    /// Held background bundle. As with illustrations, sprites are loaded from it on each request.
    /// </summary>
    private AssetBundle assetBundleBG = null;
    /// <summary>
    /// Unloads the held bg bundle first. It then opens AssetBundles/bg/&lt;strname&gt;.unity3d when
    /// the null and existence checks pass.
    /// </summary>
    private void LoadAssetBG(string strname)
    {
        if (assetBundleBG != null)
        {
            assetBundleBG.Unload(true);
        }
        if (string.IsNullOrEmpty(strname))
            return;
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "bg/" + strname);
        if (assetBundleBG == null && File.Exists(szPath) == true)
        {
            strBGName = null;
            assetBundleBG = AssetBundle.LoadFromFile(szPath);
        }
        else
        {
            return;
        }
    }
    public Sprite GetSpriteBG(string strname)
    {
        if (string.IsNullOrEmpty(strname))
            return null;
        // The bundle matches on "bg/" + strname, and the sprite inside is also named strname.
        if (assetBundleBG != null && assetBundleBG.name.Equals("bg/" + strname))
        {
            return assetBundleBG.LoadAsset<Sprite>(strname);
        }
        else
        {
            LoadAssetBG(strname);
            // Returns null when no bg bundle ended up held, avoiding LoadAsset on null.
            if (assetBundleBG == null)
                return null;
            return assetBundleBG.LoadAsset<Sprite>(strname);
        }
    }
    /// <summary>
    /// Unloads the held bg bundle and nulls its field.
    /// </summary>
    private void UnloadBGForce()
    {
        if (assetBundleBG != null)
        {
            assetBundleBG.Unload(true);
            assetBundleBG = null;
        }
    }

    /// <summary>
    /// Skeleton data loaded together with the two controllers below from spawn/spawn.unity3d.
    /// </summary>
    private Spine.Unity.SkeletonDataAsset skSpawnAnim;
    /// <summary>
    /// Controller for the friendly spawn animation.
    /// </summary>
    private RuntimeAnimatorController ctrSpawnFriendly;
    /// <summary>
    /// Controller for the enemy spawn animation.
    /// </summary>
    private RuntimeAnimatorController ctrSpawnEnemy;

    private AssetBundle assetBundleSpawnAnim = null;
    /// <summary>
    /// Loads all three assets in one pass when the bundle is first opened. While the bundle is
    /// held, later calls do nothing.
    /// </summary>
    private void LoadAssetSpawnAnim()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "spawn/spawn");
        if (assetBundleSpawnAnim == null && File.Exists(szPath) == true)
        {
            assetBundleSpawnAnim = AssetBundle.LoadFromFile(szPath);
            skSpawnAnim = assetBundleSpawnAnim.LoadAsset<Spine.Unity.SkeletonDataAsset>("spawn_SkeletonData");
            ctrSpawnFriendly = assetBundleSpawnAnim.LoadAsset<RuntimeAnimatorController>("ControllerFriendly");
            ctrSpawnEnemy = assetBundleSpawnAnim.LoadAsset<RuntimeAnimatorController>("ControllerEnemy");
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Each of the three spawn getters checks only its own field and falls back to the shared
    /// loader.
    /// </summary>
    public Spine.Unity.SkeletonDataAsset GetSkDataSpawnAnim()
    {
        if (skSpawnAnim != null)
        {
            return skSpawnAnim;
        }
        else
        {
            LoadAssetSpawnAnim();
            return skSpawnAnim;
        }
    }
    /// <summary>
    /// Cached friendly controller, or a load of the whole spawn bundle.
    /// </summary>
    public RuntimeAnimatorController GetControllerSpawnFriendly()
    {
        if (ctrSpawnFriendly != null)
        {
            return ctrSpawnFriendly;
        }
        else
        {
            LoadAssetSpawnAnim();
            return ctrSpawnFriendly;
        }
    }
    /// <summary>
    /// Cached enemy controller, or a load of the whole spawn bundle.
    /// </summary>
    public RuntimeAnimatorController GetControllerSpawnEnemy()
    {
        if (ctrSpawnEnemy != null)
        {
            return ctrSpawnEnemy;
        }
        else
        {
            LoadAssetSpawnAnim();
            return ctrSpawnEnemy;
        }
    }

    /// <summary>
    /// Clears all three cached assets before closing the bundle, so each getter reloads on its next
    /// call.
    /// </summary>
    private void UnloadSpawnForce()
    {
        skSpawnAnim = null;
        ctrSpawnFriendly = null;
        ctrSpawnEnemy = null;
        if (assetBundleSpawnAnim != null)
        {
            assetBundleSpawnAnim.Unload(true);
            assetBundleSpawnAnim = null;
        }
    }


    //*** Curio Anim ***
    private AssetBundle assetBundleCurioAnim = null;
    /// <summary>
    /// Skeleton data from animetc/curio.unity3d.
    /// </summary>
    private Spine.Unity.SkeletonDataAsset skCurioAnim;
    /// <summary>
    /// Controller loaded in the same pass as the skeleton data.
    /// </summary>
    private RuntimeAnimatorController ctrCurio;
    /// <summary>
    /// Same one-shot flow as the spawn loader. Both assets are read when the bundle is first
    /// opened.
    /// </summary>
    private void LoadAssetCurioAnim()
    {
        string szPath = string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, "animetc/curio");
        if (assetBundleCurioAnim == null && File.Exists(szPath) == true)
        {
            assetBundleCurioAnim = AssetBundle.LoadFromFile(szPath);
            skCurioAnim = assetBundleCurioAnim.LoadAsset<Spine.Unity.SkeletonDataAsset>("curio_SkeletonData");
            ctrCurio = assetBundleCurioAnim.LoadAsset<RuntimeAnimatorController>("ControllerCurio");
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Returns the cached skeleton data or loads the curio bundle, which also fills ctrCurio.
    /// </summary>
    public Spine.Unity.SkeletonDataAsset GetSkDataCurioAnim()
    {
        if (skCurioAnim != null)
        {
            return skCurioAnim;
        }
        else
        {
            LoadAssetCurioAnim();
            return skCurioAnim;
        }
    }

}
