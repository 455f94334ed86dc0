/*
 * Plays a randomly chosen eel swim animation at random intervals. Each time the countdown passes
 * zero, it picks one of three heights and one of two directions and plays the matching Animator
 * state. It then waits a fresh random interval between the minimum and maximum.
 */
using System;

using UnityEngine;



public class EelController : MonoBehaviour 
{
    public float m_MinimumNextMove = 4;
    public float m_MaximumNextMove = 6;
    
    private float m_timeToNextMove;
    private Animator m_animator;

    // Use this for initialization
    void Start () 
    {
        // The first wait is 3 seconds shorter than the others; with the defaults of 4 and 6 it
        // falls between 1 and 3 seconds.
        m_timeToNextMove = UnityEngine.Random.Range(m_MinimumNextMove, m_MaximumNextMove) - 3;  
        m_animator = gameObject.GetComponentInChildren<Animator>();     
    }
    
    // Update is called once per frame
    void Update () {

        m_timeToNextMove -= Time.deltaTime;
        if (m_timeToNextMove < 0)
        {
            // Later waits use the full range, without the 3-second reduction.
            m_timeToNextMove = UnityEngine.Random.Range(m_MinimumNextMove, m_MaximumNextMove);
            int middle = 0;
            bool leftToRight;
            
            // generate random middle
            middle = UnityEngine.Random.Range(0, 3);
            
            // generate left to right
            leftToRight = UnityEngine.Random.Range(0, 2) == 1;
            
            // Random.Range with ints excludes its upper bound, so middle is 0, 1 or 2 and the
            // direction flag is true half the time. 0, 1 and 2 select the LOW, MID and TOP states,
            // whose names must match the Animator's states exactly.
            switch (middle)
            {
                case 0:
                if (leftToRight)
                {
                    m_animator.Play("LOW Left to Right");
                }
                else
                {
                    m_animator.Play("LOW Right to Left");
                }
                break;

                case 1:
                if (leftToRight)
                {
                    m_animator.Play("MID Left to Right");
                }
                else
                {
                    m_animator.Play("MID Right to Left");
                }
                break;
                
                case 2:
                if (leftToRight)
                {
                    m_animator.Play("TOP Left to Right");
                }
                else
                {
                    m_animator.Play("TOP Right to Left");
                }
                break;
            }
            
        }
    }
}
