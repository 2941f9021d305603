/*
 * Downloads a file over HTTP into Application.persistentDataPath and records its version in a
 * sidecar file named after it plus ".version". DownloadFileToPersistentPath skips the request when
 * the sidecar already holds a version at least as high as the one asked for. Otherwise it creates
 * the parent folders, writes the data and then writes the sidecar.
 * DownloadFileToPersistentPathByLoader wraps that coroutine in LoadingManager register and
 * complete calls under the "downloadfiles" type, so the loading screen counts each url as one
 * item. Both are coroutines and run through StartCoroutine on the instance that Awake stores.
 */
using UnityEngine;
using System.Collections;
using System;
using BestHTTP;
using System.IO;
using System.Text;
using System.Collections.Generic;
using com.talrevex.mekuru;

public class DownloadFiles : MonoBehaviour
{
    /// <summary>
    /// Holds the component from the most recent Awake, so a second DownloadFiles in a scene
    /// replaces the first as Instance.
    /// </summary>
    private static DownloadFiles instance = null;
    public static DownloadFiles Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {

    }

    /// <summary>
    /// The url is the item's key within "downloadfiles", so two downloads of the same url share one
    /// progress entry.
    /// </summary>
    public IEnumerator DownloadFileToPersistentPathByLoader(string url, string localPath, int version)
    {
        LoadingManager.Instance.LoadingRegister("downloadfiles", url);
        yield return DownloadFileToPersistentPath(url, localPath, version);
        LoadingManager.Instance.LoadingComplete("downloadfiles", url);
    }
    public IEnumerator DownloadFileToPersistentPath(string url, string localPath, int version)
    {
        String localAbsolutePath = Path.Combine(Application.persistentDataPath, localPath);
        // The sidecar must hold a plain integer because Convert.ToInt32 parses it; example: with 3
        // stored, a request for version 2 or 3 skips the download and a request for 4 fetches the
        // file again.
        String localAbsolutePathVersion = Path.Combine(Application.persistentDataPath, localPath + ".version");
        bool isReturn = false;
        if (File.Exists(localAbsolutePathVersion))
        {
            string fileData = File.ReadAllText(localAbsolutePathVersion);
            int availableVersion = System.Convert.ToInt32(fileData);
            if (availableVersion >= version)
            {
                Debug.LogFormat("-------------- has download {0}, version{1}" , url,version);
                isReturn = true;
            }
        }
        if (!isReturn)
        {

            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get);
            request.Send();

            yield return StartCoroutine(request);
            HTTPResponse response = request.Response;


            if (response != null && response.IsSuccess)
            {
                var dirs = localPath.Split('/');
                var localPathMkDir = Application.persistentDataPath;
                // Every segment but the last is a folder: for "a/b/c.bin" this creates a, then
                // a/b, and leaves c.bin as the file name. Only '/' is split on.
                for (int i = 0; i < dirs.Length-1; i++)
                {
                    var dir = dirs[i];
                    localPathMkDir = Path.Combine(localPathMkDir, dir);
                    Debug.LogFormat("LocalPathMkDir:{0}", localPathMkDir);
                    Directory.CreateDirectory(localPathMkDir);
                }

                using (FileStream fileStream = new FileStream(localAbsolutePath, FileMode.Create))
                {
                    fileStream.Write(response.Data, 0, response.Data.Length);
                    fileStream.Close();
                }
                // The version is written only after the data, so if writing the data throws, no
                // new sidecar is left and the next call downloads again.
                using (FileStream fileStreamVersion = new FileStream(localAbsolutePathVersion, FileMode.Create))
                {

                    // GetBytes does not emit the byte order mark, so the sidecar holds just the
                    // digits, for example "3".
                    byte[] test = new UTF8Encoding(true).GetBytes(Convert.ToString(version));
                    fileStreamVersion.Write(test, 0, test.Length);
                    fileStreamVersion.Close();
                }
            }
            else
            {
                Debug.LogErrorFormat("Download {0} Error", url);
                // A failed download is logged and not retried here, so this coroutine, and any
                // loader task waiting on it, still completes when the url is unreachable.
                yield break;
            }
        }
    }

    void Update()
    {

    }
}
