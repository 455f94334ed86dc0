/*
 * Runs one spell effect through three phases: wind-up, projectile flight and impact. The
 * constructor creates a root object under the parent with its own audio source and spawns the
 * wind-up components. When the template names a bone, it also moves the root to that bone. The
 * caller then calls update once per frame; update advances the phase clock, moves the root and
 * retires expired components. explode jumps to the impact phase. On each phase change,
 * startNewPhase drops the components that should not carry over and builds the new phase's
 * components, all parented to the shared root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;







public class AntiBossSpell
{
	



	private GameObject m_spellRoot;

	private Game m_game;
	
	private SpellTemplate m_spellTemplate;

	/// <summary>
	/// Current phase; startNewPhase sets it only after that phase's components have been built.
	/// </summary>
	private SpellPhase m_phase;

	/// <summary>
	/// Seconds elapsed in the current phase, summed from Time.deltaTime in update; every component
	/// compares it with its own StartTime and EndTime.
	/// </summary>
	private float m_phaseProgress = 0.0f;

	private float m_range;

	private AudioSource m_audioSource;
	
	/// <summary>
	/// Destination in the parent's local space, since update measures it against the root's
	/// localPosition.
	/// </summary>
	private Vector3 m_target;

	/// <summary>
	/// Scene object the root follows during wind-up; null when the template gives no Bone1.
	/// </summary>
	private GameObject m_bone;
	
	/// <summary>
	/// Live components; an entry is removed when it destroys itself or when a phase change discards
	/// it.
	/// </summary>
	private List<AntiBossSpellComponent> m_components = new List<AntiBossSpellComponent>();

	public AntiBossSpell (Game game, GameObject parent, SpellTemplate spellTemplate, Vector3 target)
	{
		m_spellTemplate = spellTemplate;
		m_game = game;
		
		// root
		m_spellRoot = new GameObject("Spell Root");
		m_audioSource = m_spellRoot.AddComponent<AudioSource>();
		m_audioSource.rolloffMode = AudioRolloffMode.Linear;
		m_spellRoot.transform.parent = parent.transform;
		// Wind-up components are parented to the root, so moving the root to the bone below
		// carries them along.
		startNewPhase(SpellPhase.WindUp);

		m_target = target;
		
		// When Bone1 is empty m_bone stays null, and the windup leaves the root where it is.
		if(spellTemplate.Bone1 != string.Empty) {	
			// Find bone start
			m_bone = GameObject.Find(m_game.m_fairyTemplate.getBoneName(spellTemplate.Bone1));
			Common.logDebug(m_bone+ " "+m_bone.transform.position);
			// Start the wind-up at the bone's current world position.
			m_spellRoot.transform.position = m_bone.transform.position;
		}
	}

	public SpellTemplate SpellTemplate
	{
		get { return m_spellTemplate; }
		set { m_spellTemplate = value; }
	}

	/// <summary>
	/// Builds the components for newPhase and then records it as the current phase; the Projectile
	/// and Impact cases first prune the list, walking backward so RemoveAt never skips an entry.
	/// </summary>
	internal void startNewPhase(SpellPhase newPhase)
	{
		switch (newPhase)
		{
			case SpellPhase.WindUp:
				Common.logDebug("starting windup");
				// initial spawn for all components
				for (int i = 0; i < m_spellTemplate.WindupComponents.Count; i++)
				{	
					AntiBossSpellComponent component = new AntiBossSpellComponent(m_spellRoot, m_spellTemplate.WindupComponents[i]);
					component.update(m_phaseProgress, newPhase);
					m_components.Add(component);
				}
				m_phaseProgress = 0.0f;
				break;

			case SpellPhase.Projectile:
				Common.logDebug("starting projectile");
				// delete all temporal components, replace thoese that needed to persist

				for (int i = m_components.Count - 1; i >= 0; i--)
				{
					AntiBossSpellComponent component = m_components[i];

					// With no PersistToProjectileAs the component ends here; when
					// PersistToProjectileAs differs from its own prefab the instance is swapped;
					// when the two are equal it carries over unchanged.
					if (component.ComponentTemplate.PersistToProjectileAs == null)
					{
						component.Destroy();
						component = null;
						m_components.RemoveAt(i);
					}
					else if (component.ComponentTemplate.PersistToProjectileAs != component.ComponentTemplate.PrefabTemplate)
					{
						component.ReplaceWithProjectile();
					}
				}

				// The clock restarts before spawning, so the new projectile components are checked
				// at time zero.
				m_phaseProgress = 0.0f;
				for (int i = 0; i < m_spellTemplate.ProjectileComponents.Count; i++)
				{
					AntiBossSpellComponent component = new AntiBossSpellComponent(m_spellRoot, m_spellTemplate.ProjectileComponents[i]);
					component.update(m_phaseProgress, newPhase);
					m_components.Add(component);
				}


				// The fire sound plays only while sound effects are switched on, reusing the
				// root's audio source.
				if (AudioManager.SFXOn)
				{
					m_audioSource.clip = Resources.Load<AudioClip>("SoundFX/General/Spell Fire");
					m_audioSource.Play();
				}

				break;

			case SpellPhase.Impact:
				// delete all components that don't have persistToImpact
				for (int i = m_components.Count - 1; i >= 0; i--)
				{
					// Only components flagged PersistToImpact survive into the impact phase.
					if (!m_components[i].ComponentTemplate.PersistToImpact)
					{
						m_components[i].Destroy();
						m_components.RemoveAt(i);
					}
				}

				// replace all impact components with new ones
				m_phaseProgress = 0.0f;
				for (int i = 0; i < m_spellTemplate.ImpactComponents.Count; i++)
				{
					AntiBossSpellComponent component = new AntiBossSpellComponent(m_spellRoot, m_spellTemplate.ImpactComponents[i]);
					component.update(m_phaseProgress, newPhase);
					m_components.Add(component);
					// Impact components sit at the root's origin, which is wherever the root had
					// travelled when the phase changed.
					component.ComponentRoot.transform.localPosition = Vector3.zero;
				}




				if (AudioManager.SFXOn)
				{
					m_audioSource.clip = Resources.Load<AudioClip>("SoundFX/General/Spell Impact");
					m_audioSource.Play();
				}

				break;
		}

		m_phase = newPhase;
	}

	/// <summary>
	/// Advances the current phase by one frame. Returns false once the spell is over and its root
	/// destroyed, so the caller can drop it; otherwise returns true.
	/// </summary>
	internal bool update()
	{
		// for now, we can rely on this to be local to framerate
		m_phaseProgress += Time.deltaTime;

		switch (m_phase)
		{
			case SpellPhase.WindUp:
				
				// Example: with WindUpLength 1.0 the switch happens on the first frame after 1.1
				// seconds.
				if (m_phaseProgress > m_spellTemplate.WindUpLength + 0.1f)
				{
					if (m_bone != null)
					{
						// A last snap, so the projectile leaves from the bone's latest position.
						m_spellRoot.transform.position = m_bone.transform.position;
					}
					startNewPhase(SpellPhase.Projectile);
				}
				else
				{
					// update components and follow the bone
					for (int i = m_components.Count - 1; i >= 0; i--)
					{
						// False means the component has passed its EndTime and already destroyed
						// itself.
						if (!m_components[i].update(m_phaseProgress, m_phase))
						{
							m_components.RemoveAt(i);
						}
					}
					if (m_bone != null)
					{
						m_spellRoot.transform.position = m_bone.transform.position;
					}
				}

				break;
			case SpellPhase.Projectile:
				// Components are not ticked during flight; only the root moves, in the parent's
				// local space.
				Vector3 directionVector = m_target - m_spellRoot.transform.localPosition;
				float distance = directionVector.magnitude;

				// If this frame's step would reach or pass the target, snap to it and finish.
				// Example: speed 10 and deltaTime 0.02 give a step of 0.2, so a remaining distance
				// of 0.15 ends the spell here with no impact phase.
				if (distance < Time.deltaTime * m_spellTemplate.ProjectileSpeed)
				{
					m_spellRoot.transform.localPosition = m_target;
					Object.Destroy(m_spellRoot);
					return false;
				}
				else
				{
					m_spellRoot.transform.localPosition += directionVector.normalized * Time.deltaTime * m_spellTemplate.ProjectileSpeed;
					// Turns the root to face its direction of travel.
					m_spellRoot.transform.rotation = Quaternion.LookRotation(directionVector);
				}

				break;
			case SpellPhase.Impact:

				// Impact ends after ImpactLength seconds; destroying the root also destroys every
				// component under it.
				if (m_phaseProgress > m_spellTemplate.ImpactLength)
				{
					Object.Destroy(m_spellRoot);
					return false;
				}
				else
				{
					for (int i = m_components.Count - 1; i >= 0; i--)
					{
						if (!m_components[i].update(m_phaseProgress, m_phase))
						{
							m_components.RemoveAt(i);
						}
					}
				}

				break;
		}

		return true;
	}

	/// <summary>
	/// Lets outside code cut the flight short and play the impact wherever the root is now.
	/// </summary>
	internal void explode ()
	{
		startNewPhase(SpellPhase.Impact);
	}

	/// <summary>
	/// True when gameObj is the prefab instance of one of the live components, so a caller can map
	/// a scene object back to this spell.
	/// </summary>
	internal bool MatchGameObject(GameObject gameObj)
	{
		for (int i = 0; i < m_components.Count; i++)
		{
			if(m_components[i].Prefab == gameObj)
			{
				return true;
			}
		}
		return false;
	}

	internal void destroy()
	{
		// The components go with the root as its children; m_components itself is not cleared.
		Object.Destroy(m_spellRoot);
	}
}
