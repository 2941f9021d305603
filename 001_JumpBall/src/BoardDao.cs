/*
 * Reads a notice-board JSON payload whose notices array holds entries with a publish time, a type,
 * localized text and a display condition. LoadBoardsImageCache is a coroutine that collects the
 * picture URLs of image notices, downloads them in parallel, and caches the results as sprites in
 * Url2Sprite. LoadBoards parses the same data again, decides for each entry whether to show it,
 * and hands those entries to CartoonMenuController. The show decision reads an hour stamp from
 * PlayerPrefs under "board" plus the publish time; this class reads that key but never writes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using System.IO;
using System;

public class BoardDao
{

    /// <summary>
    /// Keyed by the lower-cased request URL; static, so it is shared no matter which BoardDao
    /// instance is used.
    /// </summary>
    public static Dictionary<string, Sprite> Url2Sprite = new Dictionary<string, Sprite>();
    private static volatile BoardDao instance = null;
    private static object syncRoot = new object();

    private BoardDao()
    {
    }

    /// <summary>
    /// Double-checked lock: the outer check skips locking once the instance exists, and the inner
    /// check stops two threads that both saw null from each creating an instance.
    /// </summary>
    public static BoardDao Instance
    {
        get
        {

            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new BoardDao();
                    }
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Meant to be run with StartCoroutine. It ends early if parsing throws a FormatException;
    /// otherwise it waits at most about 4 seconds for the downloads.
    /// </summary>
    public static IEnumerator LoadBoardsImageCache(JsonData data)
    {
        List<string> imageUrlList = new List<string>();

        // 数据解析

        bool hasError = false;

        try
        {
            JsonData noticesData = data["notices"];
            IList<JsonData> noticesArray = noticesData.ValueAsArray();

            foreach (JsonData toData in noticesArray)
            {
                var entry = new BoardEntry();

                entry.publishTime = toData["publish_time"].ValueAsString();

                // Any type other than text or image counts as text, so such a notice adds no URL.
                if (toData["type"].ValueAsString().Equals("text"))
                {
                    entry.type = BoardType.Text;
                }
                else if (toData["type"].ValueAsString().Equals("image"))
                {
                    entry.type = BoardType.Image;
                }
                else
                {
                    entry.type = BoardType.Text;
                }

                JsonData langData = toData["lang"];
                // Missing lang fields leave the entry's empty-string defaults in place.
                if (langData["title"] != null)
                {
                    entry.title = langData["title"].ValueAsString();
                }
                if (langData["subtitle"] != null)
                {
                    entry.subTitle = langData["subtitle"].ValueAsString();
                }
                if (langData["content"] != null)
                {
                    entry.content = langData["content"].ValueAsString();
                }
                if (langData["link"] != null)
                {
                    entry.link = langData["link"].ValueAsString();
                }
                if (langData["pic"] != null)
                {
                    entry.imgUrl = langData["pic"].ValueAsString();

                    // Only image notices that have a pic are downloaded; a pic on a text notice is
                    // stored but not fetched.
                    if (entry.type == BoardType.Image)
                    {
                        imageUrlList.Add(entry.imgUrl);
                    }
                }
            }
        }
        catch (FormatException error)
        {
            Debug.LogFormat("Board 解析失败");
            hasError = true;
        }

        float startTime = 0;
        // 加载图片资源
        if (hasError)
        {
            Debug.LogWarning("yield break");
            yield break;
        }
        else
        {
            List<UnityWebRequest> wwwList = new List<UnityWebRequest>();
            foreach (var url in imageUrlList)
            {
                Debug.LogWarningFormat("{0},url={1}",Time.time,url);
                // All requests are sent up front, each with a 4-second timeout, and are then
                // polled together below rather than awaited one by one.
                var www = UnityWebRequest.GetTexture(url);
                www.timeout = 4;
                www.Send();
                wwwList.Add(www);
            }

            // The overall 4-second limit is measured from after every request has been sent.
            startTime = Time.time;            

            while (true)
            {
                bool isDone = true;
                for (int i = 0; i < wwwList.Count; i++)
                {
                    // The scan skips unfinished requests and caches every finished one this frame;
                    // finished ones are written again on later frames.
                    if (!wwwList[i].isDone)
                    {
                        isDone = false;
                        continue;
                    }
                    // Failed requests are skipped, so their URLs simply have no cached sprite.
                    if (!wwwList[i].isError)
                    {
                        var texture = ((DownloadHandlerTexture)wwwList[i].downloadHandler).texture;
                        // The sprite covers the whole texture with its pivot at (0,0). Because the
                        // key is lower-cased, lookups must lower-case the URL too.
                        Url2Sprite[wwwList[i].url.ToLower()] = Sprite.Create(texture,
                        new Rect(0, 0, texture.width, texture.height), new Vector2());
                    }
                }
                // The loop ends when every request has finished or 4 seconds of game time have
                // passed. For example, one stuck request ends the wait at 4 seconds, and the
                // finished requests are already cached by then.
                if (isDone || Time.time-startTime>=4)
                {
                    break;
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Processes notices in order and shows each qualifying one at once. A FormatException stops
    /// the remaining notices, but those already shown stay shown.
    /// </summary>
    public void LoadBoards(JsonData data)
    {
        // 数据解析
        try
        {
            

            JsonData noticesData = data["notices"];
            IList<JsonData> noticesArray = noticesData.ValueAsArray();

            foreach (JsonData toData in noticesArray)
            {
                var entry = new BoardEntry();

                entry.publishTime = toData["publish_time"].ValueAsString();

                if (toData["type"].ValueAsString().Equals("text"))
                {
                    entry.type = BoardType.Text;
                }
                else if (toData["type"].ValueAsString().Equals("image"))
                {
                    entry.type = BoardType.Image;
                }
                else
                {
                    entry.type = BoardType.Text;
                }

                JsonData langData = toData["lang"];
                if (langData["title"] != null)
                {
                    entry.title = langData["title"].ValueAsString();
                }
                if (langData["subtitle"] != null)
                {
                    entry.subTitle = langData["subtitle"].ValueAsString();
                }
                if (langData["content"] != null)
                {
                    entry.content = langData["content"].ValueAsString();
                }
                if (langData["link"] != null)
                {
                    entry.link = langData["link"].ValueAsString();
                }
                if (langData["pic"] != null)
                {
                    entry.imgUrl = langData["pic"].ValueAsString();
                }

                // A notice without a link keeps an empty string here, which ToLinkType maps to
                // OpenUrl.
                entry.linkType = ToLinkType(entry.link);

                // The condition's appearence value decides how often the notice comes back;
                // unknown values count as once.
                entry.appearenceType = ToAppearenceType(toData["condition"]["appearence"].ValueAsString());

                if (CheckIfShow(entry))
                {
                    CartoonMenuController.instance.ShowBoard(entry);
                }

            }
        }
        catch (FormatException error)
        {
            Debug.LogFormat("Board 解析失败");
        }
    }

    /// <summary>
    /// Checks the prefixes in order: a link starting with skin gives OpenSkin, and one starting
    /// with http gives OpenUrl. Anything unmatched, including an empty link, also gives OpenUrl.
    /// </summary>
    private BoardLinkType ToLinkType(string link)
    {
        if (link.StartsWith("http"))
        {
            return BoardLinkType.OpenUrl;
        }
        else if (link.StartsWith("skin"))
        {
            return BoardLinkType.OpenSkin;
        }
        else if (link.StartsWith("tile"))
        {
            return BoardLinkType.OpenTile;
        }
        else if (link.StartsWith("color"))
        {
            return BoardLinkType.OpenColor;
        }
        else
        {
            return BoardLinkType.OpenUrl;
        }
    }

    private BoardAppearenceType ToAppearenceType(string str)
    {
        if (str.Equals("once"))
        {
            return BoardAppearenceType.Once;
        }
        else if (str.Equals("everystartup"))
        {
            return BoardAppearenceType.Everystartup;
        }
        else if (str.Equals("everyday"))
        {
            return BoardAppearenceType.Everyday;
        }
        else
        {
            return BoardAppearenceType.Once;
        }
    }

    /// <summary>
    /// Once shows only when no stamp is stored. Everyday shows when no stamp is stored or when at
    /// least 24 hours have passed; for example, a stamp of 480000 and a current 480030 gives 30, so
    /// it shows. Everystartup always shows.
    /// </summary>
    private bool CheckIfShow(BoardEntry entry)
    {
        switch (entry.appearenceType)
        {
            case BoardAppearenceType.Once:
                int lastShowStampOnce = PlayerPrefs.GetInt("board" + entry.publishTime, 0);
                if (lastShowStampOnce == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            // 1小时*24=1天
            case BoardAppearenceType.Everyday:
                int lastShowStampOften = PlayerPrefs.GetInt("board" + entry.publishTime, 0);
                if (lastShowStampOften == 0)
                {
                    return true;
                }
                else
                {
                    int subTime = GetTimeStampHours() - lastShowStampOften;
                    
                    if (subTime >= 24)
                    {
                        return true;
                    }
                    else {
                        return false;
                    }
                }
                
            case BoardAppearenceType.Everystartup:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns whole hours since the Unix epoch in UTC, rounded down; this is the same unit
    /// CheckIfShow compares against the stored stamp.
    /// </summary>
    public static int GetTimeStampHours()
    {
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt32(Math.Floor(ts.TotalHours));
    }

}
