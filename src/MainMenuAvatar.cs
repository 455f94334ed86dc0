using UnityEngine;

/// <summary>
/// One fairy in the main menu. It swims from its home spot to the ready position when chosen
/// and back when the next one is; while it swims with lockWhileSwimming set it is Locked, so a
/// second tap waits. Its "Aura" child shows that the fairy is owned.
/// </summary>
public class MainMenuAvatar : MonoBehaviour
{
    public WinxFairy WhoAmI;
    public float SwimSpeed = 6.0f;

    private Vector3 m_home;
    private Vector3 m_target;
    private bool m_swimming = false;
    private bool m_locked = false;

    public bool Locked
    {
        get { return m_locked; }
    }

    void Awake()
    {
        m_home = transform.position;
        m_target = m_home;
    }

    void Start()
    {
        transform.Find("Aura").gameObject.SetActive(SavedGameState.FairyIsUnlocked(WhoAmI));
    }

    public void SwimTo(Vector3 position, bool lockWhileSwimming)
    {
        m_target = position;
        m_swimming = true;
        m_locked = lockWhileSwimming;
    }

    public void SwimHome()
    {
        SwimTo(m_home, false);
    }

    public void SetAura()
    {
        transform.Find("Aura").gameObject.SetActive(true);
    }

    void Update()
    {
        if (!m_swimming)
        {
            return;
        }
        Vector3 toTarget = m_target - transform.position;
        float step = SwimSpeed * Time.deltaTime;
        if (toTarget.magnitude <= step)
        {
            transform.position = m_target;
            m_swimming = false;
            m_locked = false;
        }
        else
        {
            transform.position = transform.position + toTarget.normalized * step;
        }
    }
}
