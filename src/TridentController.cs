using UnityEngine;

/// <summary>
/// On the trident prefab. Setting m_setOff starts the strike once; enabling the object again
/// (a restart shows it again) makes it ready for the next one.
/// </summary>
public class TridentController : MonoBehaviour
{
    public bool m_setOff = false;

    private bool m_struck = false;
    private Animator m_animator;

    void Awake()
    {
        m_animator = GetComponentInChildren<Animator>();
    }

    void OnEnable()
    {
        m_setOff = false;
        m_struck = false;
    }

    void Update()
    {
        if (m_setOff && !m_struck)
        {
            m_struck = true;
            if (m_animator != null)
            {
                m_animator.SetTrigger("Attack");
            }
        }
    }
}
