using UnityEngine;



/// <summary>
/// Logs average FPS, particle count and, when a Game is present, progress every updateInterval
/// seconds.
/// </summary>
public class FPSCounter : MonoBehaviour 
{
        public float updateInterval = 10.0f;
    
        private float accum   = 0; // FPS accumulated over the interval
        private int   frames  = 0; // Frames drawn over the interval
        private float timeleft; // Left time for current interval
        private Game m_game;
    // Use this for initialization
    void Start () 
    {
        timeleft = updateInterval;  
        m_game = gameObject.GetComponent<Game>();
    }
    
    // Update is called once per frame
    void Update () 
    {
        timeleft -= Time.deltaTime;
        // deltaTime is scaled, so multiplying by timeScale recovers the real rate. For example,
        // timeScale 0.5 and deltaTime 0.01 count as 50 FPS.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;
        
        // Interval ended - update GUI text and start new interval
        if( timeleft <= 0.0 ) 
        {
            // display two fractional digits (f2 format)
            float fps = accum/frames;
            
            string text;
            if (m_game != null)
            {
                text = string.Format("{0:F2} FPS, {1} Particles {2} m",fps, Common.GetParticleCount(gameObject), m_game.CurrentProgress);    
            }
            else
            {
                text = string.Format("{0:F2} FPS, {1} Particles", fps, Common.GetParticleCount(gameObject));  
            }
            Common.logDebug(text);
            // Resetting here makes each report cover only its own interval.
            timeleft = updateInterval;
            accum = 0f;
            frames = 0;
        }

    }
}
