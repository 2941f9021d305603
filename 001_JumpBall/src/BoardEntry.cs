/*
 * Holds one notice as parsed by BoardDao: its type, link kind and appearance rule, its text
 * fields, and its publish time, which BoardDao combines with "board" to form the PlayerPrefs key
 * that tracks when it was shown. The string fields start as empty strings rather than null. A
 * notice missing a title, subtitle, link, picture or content therefore still yields usable empty
 * values, which ToLinkType relies on when the link is absent. The properties are plain accessors
 * with no checks or conversion.
 */
using UnityEngine;

public class BoardEntry {
    /// <summary>
    /// Until they are assigned, the enum fields hold their default zero value.
    /// </summary>
    private BoardType _type;
    private BoardLinkType _linkType;
    private BoardAppearenceType _appearenceType;
    private string _title = string.Empty;
    private string _subTitle = string.Empty;
    private string _link = string.Empty;
    private string _imgUrl = string.Empty;
    private string _content = string.Empty;
    private string _publishTime = string.Empty;

    public BoardEntry()
    {

    }

    public BoardType type
    {
        set
        {
            _type = value;
        }
        get
        {
            return _type;
        }
    }

    public BoardLinkType linkType
    {
        set
        {
            _linkType = value;
        }
        get
        {
            return _linkType;
        }
    }

    public string title
    {
        set
        {
            _title = value;
        }
        get
        {
            return _title;
        }
    }

    public string subTitle
    {
        set
        {
            _subTitle = value;
        }
        get
        {
            return _subTitle;
        }
    }

    public string link
    {
        set
        {
            _link = value;
        }
        get
        {
            return _link;
        }
    }

    public string imgUrl
    {
        set
        {
            _imgUrl = value;
        }
        get
        {
            return _imgUrl;
        }
    }

    public string content
    {
        set
        {
            _content = value;
        }
        get
        {
            return _content;
        }
    }

    public BoardAppearenceType appearenceType
    {
        set
        {
            _appearenceType = value;
        }
        get
        {
            return _appearenceType;
        }
    }

    public string publishTime
    {
        set
        {
            _publishTime = value;
        }
        get
        {
            return _publishTime;
        }
    }


    



}
