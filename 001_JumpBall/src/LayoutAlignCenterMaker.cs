/*
 * Lays out a text label and an icon side by side, centred on this object's origin, once in Start.
 * alignCenter takes the first child Text and Image and caps the text width at its rect width. It
 * places the text on the left and the image to its right, with a 10-unit gap between them. If
 * either the text or the image is missing, nothing moves.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image prefab 在 CrownTable中,  水平对齐时 会用到 
/// </summary>
public class LayoutAlignCenterMaker : MonoBehaviour
{

    void Start()
    {
        alignCenter();

    }
    /// <summary>
    /// 居中对齐
    /// </summary>
    public void alignCenter()
    {
        //0. 基本需求都是 : 图片与文字要左右连接  当文字 大于 某个宽度时 文字需要显示完善 不被遮挡

        // 知识先备  他的子节点若有两个 . 第一个是根节点本身 第二个才是子节点  
        //         所以需要 根据hasText  hasImg 参数 来判断 此节点是否也有text或者image 从而校正子节点数量 和 子节点的list 中的下标数字
        //1. 获取 panel 可显内容框的宽  获取子节点个数
        var parentSelf = GetComponent<RectTransform>();
        var panelW = parentSelf.sizeDelta.x;

        //* 获取子节点数/不含根节点 和 根节点上的text节点
        int resultChildrenCount = 0;
        int resultImgChildrenCount = 0;

        var textL = this.GetComponentsInChildren<Text>();
        Text firstChildText = null;
        if (null != textL && textL.Length > 0)
        {
            var hasText = this.GetComponent<Text>() != null;
            resultChildrenCount = textL.Length - (hasText ? 1 : 0);
            // Needs a Text below this object: when the object carries a Text itself, index 1 is
            // used and must exist.
            firstChildText = textL[hasText ? 1 : 0];
        }
        var img = this.GetComponentsInChildren<Image>();
        Image firstChildImg = null;
        if (null != img && img.Length > 0)
        {
            var hasImg = this.GetComponent<Image>() != null;
            resultImgChildrenCount = img.Length - (hasImg ? 1 : 0);
            // Same rule for Image: when the object has its own Image, a child Image must exist at
            // index 1.
            firstChildImg = img[hasImg ? 1 : 0];
        }

        //2. 获取text 全部宽度
        if (null != firstChildText && null != firstChildImg)
        {
            var textW_Test = firstChildText.GetComponent<RectTransform>().sizeDelta.x;

            // The text counts as the smaller of its preferred width and its rect width, so
            // preferred 150 in a 120-wide rect counts as 120.
            var curTextTempW = firstChildText.preferredWidth > textW_Test ? textW_Test : firstChildText.preferredWidth;

            var itemW = firstChildImg.GetComponent<RectTransform>().sizeDelta.x;

            var dis = 10f;   // item间距

            var resultW = curTextTempW + itemW + dis;

            //校正位置 text和image的位置

            var halfW = resultW / 2;
            // 求 当前text 向左的偏移值 
            //调整第2个Item(名字)                        
            var v3O = firstChildText.gameObject.transform.localPosition;
            // A NaN offset is only logged; the position is still assigned.
            if (float.IsNaN(-halfW + curTextTempW / 2))
            {
                Debug.LogError("-halfChildW + textW / 2 is NaN");
            }
            firstChildText.gameObject.transform.localPosition = new Vector3(-halfW + curTextTempW / 2, v3O.y, v3O.z);

            //调整第1个Item(图标)
            var v3O1 = firstChildImg.gameObject.transform.localPosition;
            firstChildImg.gameObject.transform.localPosition = new Vector3(firstChildText.gameObject.transform.localPosition.x + (curTextTempW / 2) + dis + (itemW / 2), v3O1.y, v3O1.z);
        }
    }

}
