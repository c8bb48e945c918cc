/// <summary>
/// Shows the frame rate on this object's GUIText, averaged over each m_updateInterval and colored
/// red below 10, yellow below 30 and green otherwise. Update accumulates a rate for each frame and,
/// when the interval runs out, writes the mean and resets the counters. After the first 10 seconds
/// of play, each interval's value is also added to a running mean, which is shown on
/// m_avgFpsGuiText if it is assigned.
/// </summary>
public class HUDFPS : UnityEngine.MonoBehaviour
{
	public UnityEngine.GUIText m_avgFpsGuiText;
    private float m_accum = 0.0f; // FPS accumulated over the interval
    private int m_frames = 0; // Frames drawn over the interval
    private float m_timeleft; // Left time for current interval
    private int m_avgFpsCount;
    private float m_avgFpsAccumulated;

    public float m_updateInterval = 0.5f;

    void Start()
    {

        if (!GetComponent<UnityEngine.GUIText>())
        {
            UnityEngine.Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }
        this.m_timeleft = this.m_updateInterval;
    }

    void Update()
    {
        this.m_timeleft -= UnityEngine.Time.deltaTime;
        // Adds timeScale / deltaTime for each frame, so a slowed time scale lowers the shown rate,
        // and the result is the mean of per-frame rates rather than frames divided by elapsed
        // time.
        this.m_accum += UnityEngine.Time.timeScale / UnityEngine.Time.deltaTime;
        ++this.m_frames;

        if (this.m_timeleft <= 0.0)
        {
            float fps = this.m_accum / this.m_frames;
            string format = System.String.Format("{0:F2} FPS", fps);

            GetComponent<UnityEngine.GUIText>().text = format;

			if (fps < 10)
				GetComponent<UnityEngine.GUIText>().material.color = UnityEngine.Color.red;
            else
                if (fps < 30)
                GetComponent<UnityEngine.GUIText>().material.color = UnityEngine.Color.yellow;
            else
                GetComponent<UnityEngine.GUIText>().material.color = UnityEngine.Color.green;
            if (null != m_avgFpsGuiText && UnityEngine.Time.time > 10f)
            {
            	m_avgFpsCount++;
            	m_avgFpsAccumulated += fps;
            	float avgFps = m_avgFpsAccumulated / m_avgFpsCount;
            	m_avgFpsGuiText.text = System.String.Format("avg: {0:F2} FPS", avgFps);
            }
            this.m_timeleft = this.m_updateInterval;
            this.m_accum = 0.0f;
            this.m_frames = 0;

        }
    }
}
