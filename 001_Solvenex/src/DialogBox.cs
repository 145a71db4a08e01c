using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ND;

#if STRIP_STATE_SAVE
using StateSaveAttr = OPS.Obfuscator.Attribute.DoNotRenameAttribute;
#else
using StateSaveAttr=ND.StateSaveCallbackAttribute;
#endif

namespace Solvenex
{
public class DialogBox : MonoBehaviour
{
    //字符对话框
	private Text contentText;

    //当前文字索引
    private int currentIndex = 0;
    [NonSerialized]
    public bool isTalkingEnd = false;
    //实际的字符content
    private string content;

    private string origin_content;

    //默认偏移,右下角
    private Vector2 contentOffset = new Vector2(20, -10);

    //记录显示位置
    Vector3 farPos = new Vector3(10000,10000,10000);

    //说话速度
    const float interval_time_base = 0.05f;
    private float interval_time = 0.06f;

    //展示完后,再死掉
    private float timer = 0f;

    //展示时间
    private float HideTime = 2.5f;

    //展示位置
    private KeyTipsUI key_tips_ui;

    [NonSerialized]
    public bool isCanReuse = true;
    [NonSerialized]
    public int index;

    private Transform show_dialog_transfrom;

    private float HideTimer;
    private bool m_isNeedHide = true;

    const float FontSize = 31.5f;
    const float BoxSize = 36.5f;
    const int MinFontNum = 16;
    const int maxFontNumPerLine =  20;
    const int MaxFontNum = 60;
    private List<int> colorTextIndexList;
    private List<string> colorList;
    private int color_index;
    
    void Awake()
    {
        key_tips_ui = transform.Find("KeyTips").GetComponent<KeyTipsUI>();
        key_tips_ui.tips_str = UITextCtrl.Instance.continues_str;
    }
    // Update is called once per frame
    void Update()
    {
        if (isCanReuse)
        {
            return;
        }

        if (Camera.main == null)
        {
            return;
        }

        if (show_dialog_transfrom == null)
        {
            return;
        }

        Vector3 pos = Camera.main.WorldToScreenPoint(show_dialog_transfrom.position);
        Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);
        worldPos.z = -0.1f;
        transform.position = worldPos;

        if (!isTalkingEnd)
        {
            //字符串未打印完
            if (Time.time >= timer)
            {
                timer = Time.time + interval_time;

                if (color_index < colorTextIndexList.Count) {
                    if (color_index % 2 == 0 && currentIndex >= colorTextIndexList[color_index] && color_index + 1 < colorTextIndexList.Count && currentIndex < colorTextIndexList[color_index + 1]) {
                        contentText.text += $"<color={colorList[color_index / 2]}>" + content[currentIndex] + "</color>";
                    }
                    else if (color_index + 1 < colorTextIndexList.Count && currentIndex >= colorTextIndexList[color_index + 1]) {
                        contentText.text += content[currentIndex];
                        color_index++;
                    }
                    else {
                        contentText.text += content[currentIndex];
                    }
                }
                else {
                    contentText.text += content[currentIndex];
                }
                if ((int)GameSettingMgr.singleton.language == (int)GameLanguage.SimplifiedChinese)
                {
                    if (currentIndex > 80)
                    {
                        contentText.resizeTextForBestFit = true;
                    }
                }
                else
                {
                    if (currentIndex > 60)
                    {
                        contentText.resizeTextForBestFit = true;
                    }
                }

                currentIndex++;
            }

            //结束打印
            if (currentIndex >= content.Length)
            {
                isTalkingEnd = true;


                currentIndex = 0;

                return;
            }
        }
        else
        {
            if (m_isNeedHide)
            {
                HideTimer -= Time.deltaTime;

                if (HideTimer <= 0)
                {
                    HideDialog();
                }
            }
        }

    }

    public void ShowContent(Transform tip_tran, string content, bool isNeedHide, bool isUseJoystick = false,bool isNeedTurn = false)
    {
        if (contentText == null)
        {
            contentText = transform.Find("content").GetComponent<Text>();
        }

        contentText.resizeTextForBestFit = false;

        if (isNeedTurn)
        {
            bgTransform.localScale = new Vector3(-1, 1, 1);
            contentOffset.x = 0;
        }
        else 
        {
            bgTransform.localScale = Vector3.one;
            contentOffset.x = 0;
        }

        isCanReuse = false;

        show_dialog_transfrom = tip_tran;

        int temp_length = content.Length;

        Vector2 sz;
        sz.x = 600;
        sz.y = 190;

        Vector2 bgSz;
        bgSz.x = 710;
        bgSz.y = 300;

        Vector2 iconPos = bgTransform.localPosition;

        int fixedFontNum = MaxFontNum;

        if (GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese || GameSettingMgr.singleton.language == GameLanguage.Japanese)
        {
            contentOffset.y = 0f;
            interval_time = interval_time_base;
            contentText.resizeTextMinSize = maxFontNumPerLine;
            contentText.resizeTextMaxSize = 30;
        }
        else 
        {
            interval_time = 0.025f;
            contentOffset.y = 0;
            fixedFontNum = 80;
            contentText.resizeTextMinSize = maxFontNumPerLine;
            contentText.resizeTextMaxSize = 30;
        }
    
        if (temp_length <= MinFontNum)
        {
            int fix = temp_length;
            if (temp_length < 8)
            {
                fix = 8;
            }
            sz.x = fix * FontSize;
            sz.y = 70;

#if CHINESE
            bgSz.x = fix * BoxSize;
            bgSz.y = 90;
#else
            bgSz.x = fix * BoxSize;
            bgSz.y = 150;
#endif
            iconPos.x += bgSz.x / 2 - 35;

            key_tips_ui.transform.localScale = Vector3.one;
        }
        else if (temp_length <= fixedFontNum)
        {
            int lineNum = temp_length/2;
            if (lineNum < MinFontNum)
            {
                lineNum = MinFontNum;
            }
            if (lineNum > maxFontNumPerLine)
            {
                lineNum = maxFontNumPerLine;
            }
            sz.x = lineNum * FontSize;
            sz.y = 130;

            #if CHINESE

            bgSz.x = lineNum * BoxSize;
            bgSz.y = 150;
            contentOffset.y += 10;

            #else
            bgSz.x = lineNum * BoxSize;
            bgSz.y = 250;
            contentOffset.y += 60;

            #endif

            iconPos.x += bgSz.x / 2 - 40;
            iconPos.y += 22;

            key_tips_ui.transform.localScale = new Vector3(1.2f, 1.2f, 1);
        }
        else
        {
            sz.x = 600;
            sz.y = 190;

            #if CHINESE

            bgSz.x = 710;
            bgSz.y = 300;
            contentOffset.y += 30;   

            #else
            bgSz.x = 710;
            bgSz.y = 300;
            contentOffset.y += 80;

            #endif

            iconPos.x += bgSz.x / 2 - 40;
            iconPos.y += 25;
            key_tips_ui.transform.localScale = new Vector3(1.2f, 1.2f, 1);
        }


        bgTransform.sizeDelta = bgSz;
        contentText.rectTransform.sizeDelta = sz;
        contentText.rectTransform.anchoredPosition = new Vector3(contentOffset.x, contentOffset.y);

        contentText.text = "";
        origin_content = content.Replace("\\n", "\n");
        this.content = cleanText(origin_content);

        isTalkingEnd = false;

        currentIndex = 0;
        timer = 0;

        HideTimer = HideTime;
        m_isNeedHide = isNeedHide;

        Vector3 pos = Camera.main.WorldToScreenPoint(show_dialog_transfrom.position);
        Vector3 worldPos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(pos);
        worldPos.z = 0;
        transform.position = worldPos;


        if (!isNeedHide)
        {
            key_tips_ui.gameObject.SetActive(true);
            key_tips_ui.GetComponent<RectTransform>().localPosition = iconPos;
        }
        else
        {
            key_tips_ui.gameObject.SetActive(false);
        }

        if (!isNeedHide)
        {   
            if (key_tips_ui.tips_str == null)
            {
                key_tips_ui.tips_str = UITextCtrl.Instance.continues_str;
            }
            key_tips_ui.ShowInGame(isUseJoystick, true);
        }

        gameObject.SetActive(true);
    }
    public RectTransform bgTransform;

    public void EndTaking() 
    {
        isTalkingEnd = true;
        contentText.text = origin_content;
        timer = 0;
        currentIndex = 0;
    }
    
    public void HideDialog()
    {
        isCanReuse = true;
        isTalkingEnd = true;
        gameObject.SetActive(false);
        transform.localPosition = farPos;
        key_tips_ui.StopEffect();
    }

    private string cleanText(string text)
    {
        if (colorTextIndexList == null) colorTextIndexList = new List<int>();
        colorTextIndexList.Clear();
        if (colorList == null) colorList = new List<string>();
        colorList.Clear();
        color_index = 0;
        string[] str_arr = text.Split(new string[] { "<color=" }, StringSplitOptions.None);
        if (str_arr.Length > 1) {
            foreach (var str in str_arr) {
                if (str.Contains(">")) {
                    int index = str.IndexOf(">");
                    colorList.Add(str.Substring(0, index));
                }
            }
        }
        bool isTag = false;
        string plain_text = "";
        foreach (char c in text)
        {
            if (c == '<')
            {
                isTag = true;
                colorTextIndexList.Add(plain_text.Length);
            }
            else if (c == '>')
            {
                isTag = false;
            }
            else if (!isTag)
            {
                plain_text += c;
            }
        }

        return plain_text;
    }
}
}
