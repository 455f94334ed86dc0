/*
 * Moves one spell thrown by the boss. After a short warm-up it reveals the projectile and drops it
 * across its parent's x-y plane towards the target's x and y with growing speed. It then flies the
 * spell forward along local z at constant speed until it reaches the target's z. Update returns
 * false when the spell is finished, either on arrival or a while after explode swaps in the
 * explosion, so the owner can discard it; destroy removes its objects.
 */
using UnityEngine;

public class BossSpell {
    private const float GRAVITY = 8f;
    private const float WARMUPTIME = 0.21f;
    private GameObject m_gameObject;
    Vector3 m_targetPosition;
    Vector3 m_firstTargetPosition;
    bool m_dropped;
    private GameObject m_rootObject;
    private bool m_exploded;
    float m_explosionTimer = 0;
    float m_warmupTimer = 0;
    AudioSource m_audioSource = null;

    public BossSpell(GameObject parent, Vector3 startPosition, Vector3 targetPosition, GameObject projectileMaster, string bossName, float spellSpeed) {
        m_targetPosition = targetPosition;
        m_spellSpeed = spellSpeed;
        m_rootObject = new GameObject("BossSpell");
        m_rootObject.transform.parent = parent.transform;
        m_rootObject.transform.position = startPosition;
        // The first leg keeps the start's local z, so the drop moves only in x and y.
        m_firstTargetPosition = new Vector3(m_targetPosition.x, m_targetPosition.y, m_rootObject.transform.localPosition.z);
        Vector3 velocity = m_firstTargetPosition - m_rootObject.transform.localPosition;
            // Acceleration scales with the first leg's length, so any drop from rest takes about
            // sqrt(2/GRAVITY) = 0.5 seconds: a distance d is covered when 0.5 × 8 × d × t² = d.
            m_speedMultiplier = velocity.magnitude; 

        m_gameObject = (GameObject)GameObject.Instantiate(projectileMaster);
        m_gameObject.transform.parent = m_rootObject.transform;
        m_gameObject.transform.localPosition = new Vector3(0, 0, 0);
        // Hidden until the warm-up ends.
        m_gameObject.SetActive(false);

        m_audioSource = m_rootObject.AddComponent<AudioSource>();
        m_audioSource.rolloffMode = AudioRolloffMode.Linear;
        // The throw sound is loaded and played only when sound effects are on.
        if (AudioManager.SFXOn) {
            m_audioSource.clip = Resources.Load("SoundFX/" + bossName + "/" + bossName + " Spell Throw") as AudioClip;
            m_audioSource.Play();
        }
    }

    public GameObject RootObject {
        get { return m_rootObject;}
        set { m_rootObject = value;}
    }

    float m_spellSpeed;
    float m_speed;
    float m_speedMultiplier;

    public bool Update() {
        // -1 marks the end of warm-up. Once the timer passes WARMUPTIME the projectile appears,
        // and movement begins in the same frame.
        if (m_warmupTimer >= 0 && m_warmupTimer < WARMUPTIME) {
            m_warmupTimer += Time.deltaTime;
            if (m_warmupTimer > WARMUPTIME) {
                m_warmupTimer = -1f;
                m_gameObject.SetActive(true);

            }
        }
        if (m_warmupTimer == -1f) {
            if (m_exploded) {
                m_explosionTimer +=Time.deltaTime;
                // An exploded spell stops moving and is kept for 10.5 seconds before it reports
                // itself finished.
                if(m_explosionTimer> 10.5f) {
                    return false;
                }
            } else if (!m_dropped) {
                Vector3 velocity = m_firstTargetPosition - m_rootObject.transform.localPosition;
                m_speed += GRAVITY * Time.deltaTime * m_speedMultiplier;
                // When the remaining distance is less than this frame's step, the height snaps to
                // the target's y and the drop ends without overshooting.
                if (velocity.magnitude < m_speed * Time.deltaTime) {
                    m_rootObject.transform.localPosition = new Vector3(m_rootObject.transform.localPosition.x, m_targetPosition.y, m_rootObject.transform.localPosition.z);
                    m_dropped = true;
                } else {
                    m_rootObject.transform.localPosition += velocity.normalized * m_speed * Time.deltaTime;
                }

            } else {
                // Finishes when the remaining z distance is under one frame's step; a target
                // behind the spell in z also ends it at once.
                float zDistance = m_targetPosition.z - m_rootObject.transform.localPosition.z;
                if (zDistance < m_spellSpeed * Time.deltaTime) {
                    return false;
                }
                m_rootObject.transform.localPosition += m_spellSpeed * Time.deltaTime * Vector3.forward;
            }
        }
        return true;
    }

    public void destroy() {
        GameObject.Destroy(m_rootObject);
    }

    internal void explode(GameObject explosionMaster) {
        // Replaces the projectile with a fresh explosion instance at the root; m_exploded then
        // stops movement in Update.
        GameObject.Destroy(m_gameObject);

        m_gameObject = (GameObject)GameObject.Instantiate(explosionMaster);
        m_gameObject.transform.parent = m_rootObject.transform;
        m_gameObject.transform.localPosition = Vector3.zero;
        m_exploded = true;
    }
}
