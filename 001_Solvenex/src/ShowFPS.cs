/*
 * Draws the frame rate at the left edge, three font heights down, with a font size of one fiftieth
 * of the screen width. The rate is recomputed about every 0.5 s from frames counted over real
 * time.
 */
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    private GUIStyle guiStyle = new GUIStyle();
    private float m_UpdateShowDeltaTime = 0.5f; //更新的时间间隔
    private float m_LastUpdateShowTime = 0.0f; //上一次更新帧率的时间 
    private int m_FrameUpdate = 0;
    private float m_FPS = 0;
    void OnGUI()
    {
        //设置显示帧率的GUIStyle
        int defaultFontSize = Screen.width / 50;
        guiStyle.normal.textColor = Color.white;
        guiStyle.fontSize = defaultFontSize;
        GUI.Label(new Rect(0, defaultFontSize*3, 200, defaultFontSize), "FPS: " + m_FPS.ToString("f2"), guiStyle);
    }

    private void Update()
    {
        m_FrameUpdate++;
        if (Time.realtimeSinceStartup - m_LastUpdateShowTime >= m_UpdateShowDeltaTime)
        {
            // Example: 30 frames counted over 0.5 s gives 60.00.
            m_FPS = m_FrameUpdate / (Time.realtimeSinceStartup - m_LastUpdateShowTime);
            m_FrameUpdate = 0;
            m_LastUpdateShowTime = Time.realtimeSinceStartup;
        }
    }
}
