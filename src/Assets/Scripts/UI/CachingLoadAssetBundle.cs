using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CachingLoadAssetBundle : MonoBehaviour {
    public string BundleURL;
    public string AssetName;
    public int version; 

	// Use this for initialization
	void Start () {
        if (string.IsNullOrEmpty(BundleURL)) BundleURL = "https://drive.google.com/uc?export=download&id=FILE_ID_PLACEHOLDER";
        StartCoroutine(DownloadAndCache());
	}

    IEnumerator DownloadAndCache(){
        
        // LoadFromCacheOrDownload must not run until the cache system is ready, so wait one frame
        // at a time.
        while (!Caching.ready)
            yield return null;

        // The cached copy is reused while URL and version match; raising version forces a fresh
        // download.
        using (WWW www = WWW.LoadFromCacheOrDownload(BundleURL, version)) {
            yield return www;
            if (www.error != null)
                throw new System.Exception("WWW download had an error:" + www.error);
            AssetBundle bundle = www.assetBundle;
            if (AssetName == "")
                Instantiate(bundle.mainAsset);
            else
                Instantiate(bundle.LoadAsset(AssetName));
           
            // Unload the AssetBundles compressed contents to conserve memory
            bundle.Unload(false);
        } // memory is freed from the web stream (www.Dispose() gets called implicitly)
    }
}
