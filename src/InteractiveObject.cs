/*
 * Places one item on a 3×3 grid of slots, moves it along its path template, and handles its hits,
 * collection, fading and sounds. Slot n sits in column n%3 and row n/3, at x =
 * (column-1)*XSEPARATION and y = (2-row)*YSEPARATION under the parent. wantsToMoveTo picks the
 * chunk now due and returns a neighbouring slot or -1. beginMovingTo then fixes the start and end
 * points, and update interpolates until the chunk ends and clears it so a new one can be picked.
 * reset restores slot, materials, hit points and timers so the same object can run again.
 */
using UnityEngine;
using System.Collections.Generic;

// Holds and processes a single path item
// (i.e. holds template data for single item, and alters its attributes e.g. position, orientation, scale, shape...)

public class InteractiveObject
{
	IOTemplate m_interactiveObjectTemplate = null;

	GameObject m_rootObject = null; // the 'gameObject' for this IO (contains physical IO child object)
	/// <summary>
	/// The prefab instance, parented under m_rootObject. update moves the root, while fading,
	/// hiding and collect act on this instance.
	/// </summary>
	GameObject m_gameObj = null;
	internal Animator m_animator = null;
	
	IOPathTemplate m_iOPathTemplate = null;
	/// <summary>
	/// wantsToMoveTo stores the due chunk in m_nextChunk, and beginMovingTo promotes it to
	/// m_activeChunk. While m_activeChunk is set, a move is in progress and no new chunk is picked.
	/// </summary>
	IOPathChunk m_nextChunk;
	IOPathChunk m_activeChunk;
	
	int m_originalSlot = 0;
	Vector3 m_startPoint;
	Vector3 m_endPoint;
	
	/// <summary>
	/// The wrapped path time at the previous wantsToMoveTo call. A chunk fires only if its start
	/// has been reached since this value.
	/// </summary>
	float m_lastUpdate;
	
	int m_activeSlot = 0;
	
	bool m_hideParticles = false;
	
	ParticleSystem[] particleSystems = null;
	
	int m_hitpoints = 0;
	
	bool m_dead = false;
	bool m_collided = false; // Detects if this IO has been collided with
	
	/// <summary>
	/// The interpolation fraction from the previous update. A smaller new fraction means path time
	/// has wrapped past TotalLength during the move.
	/// </summary>
	float m_lastPC = 0f;
	
	/// <summary>
	/// The time a fade began; 0 means no fade is running.
	/// </summary>
	float m_fadingStart = 0f;

	/// <summary>
	/// Parallel lists filled by findRenderers: entry i of m_originalMaterials is the shared
	/// material that m_renderers[i] had before its shader was swapped.
	/// </summary>
	List<Renderer> m_renderers = new List<Renderer>();
	List<Material> m_originalMaterials = new List<Material>();
	
	AudioSource m_audioSource = null;
	
	/// <summary>
	/// The value passed to the animator's Direction parameter in beginMovingTo; wantsToMoveTo sets
	/// it for the chosen direction.
	/// </summary>
	int m_requestedMoveDir = 0;
	
	Collider[] m_colliders = null;
	
	TridentController m_TridentController = null;
		
	public InteractiveObject(GameObject parent, IOTemplate iOTemplate, IOPathTemplate pathTemplate, int slot, FairyTemplate fairyTemplate)
	{
		// The fairy-specific prefab is used only when a fairy is given and the template declares a
		// custom mesh. Both paths create m_rootObject, which stays null only if the template is
		// null.
		if (fairyTemplate != null && iOTemplate.HasCustomMesh)
			setCustomIOTemplate (iOTemplate, fairyTemplate);
		else
			InteractiveObjectTemplate = iOTemplate;
		
		IOPathTemplate = pathTemplate;

		if(m_rootObject != null)
		{
			m_rootObject.name = "IO Slot " +slot;
			
			m_rootObject.transform.parent = parent.transform;
			
			// Slot 0 gives x = -XSEPARATION and y = 2*YSEPARATION; slot 8 gives x = +XSEPARATION
			// and y = 0.
			float x = ((slot % 3)-1) * Common.XSEPARATION;
			float y = (3-(slot/3 )-1) * Common.YSEPARATION;
			
			m_rootObject.transform.localPosition = new Vector3(x,y, 0f);
			
			m_rootObject.transform.localEulerAngles = new Vector3(0f,0f,0f);
		}
		
		m_activeSlot = m_originalSlot = slot;
	}
	
	public IOPathTemplate IOPathTemplate {
		get { return m_iOPathTemplate; }
		set { m_iOPathTemplate = value; }
	}
	
	public GameObject GameObj {
		get { return m_gameObj; }
		set { m_gameObj = value; }
	}

	public bool Dead {
		get { return m_dead; }
		set 
		{
			// Assigning either true or false disables every collider; only reset enables them
			// again.
			m_dead = value;	// Set this IO as no longer collidable/active
			colliderActive(false);
		}
	}
	
	public bool Collided {
		get { return m_collided; }
	}
	
	public int OriginalSlot {
		get { return m_originalSlot; }
		set { m_originalSlot = value; }
	}
	
	public int ActiveSlot {
		get { return m_activeSlot; }
		set { m_activeSlot = value; }
	}
	
	// Sum of the item's and the path's difficulty
	public float Difficulty {
		get { 
			float difficulty = 0f;
			if(InteractiveObjectTemplate != null)
				difficulty = InteractiveObjectTemplate.Difficulty;
			if(IOPathTemplate != null)
				difficulty += IOPathTemplate.Difficulty; 
			return difficulty;
		}
	}
	
	public IOTemplate InteractiveObjectTemplate {
		
		get {
			return m_interactiveObjectTemplate; 
		}
		set {
			// Destroy is deferred to the end of the frame in play mode, while DestroyImmediate is
			// used outside play mode. A fresh root and prefab instance are then built, and hit
			// points, animator, particle systems, colliders and, for Trident items, the
			// TridentController are cached from the instance.
			if(m_rootObject != null)
			{
				if(Application.isPlaying)
					GameObject.Destroy(m_rootObject); 	// Destroy previous gameObject
				else
					GameObject.DestroyImmediate(m_rootObject); 	// Destroy previous gameObject
			}
			
			if(value != null)
			{
				
				m_rootObject = new GameObject(); //new gameobject
				
				m_gameObj = (GameObject)GameObject.Instantiate(value.GameObjectMaster);
				m_gameObj.transform.parent = m_rootObject.transform;
				
				m_hitpoints = value.HitPoints;
				
				m_animator = m_gameObj.GetComponent<Animator>();
				
				particleSystems = m_gameObj.GetComponentsInChildren<ParticleSystem>();
				
				if(m_gameObj != null)
				{
					m_colliders = m_gameObj.GetComponentsInChildren<Collider>();
				}
				
				if(value.ObjectType == IOTemplate.IOType.Trident)
				{
					m_TridentController = m_gameObj.GetComponent<TridentController>();
				}
			}
			
			m_interactiveObjectTemplate = value;
		}
	}

	public void setCustomIOTemplate(IOTemplate value, FairyTemplate fairyTemplate) {
		// Performs the same rebuild as the InteractiveObjectTemplate setter, but with the prefab
		// resolved for the fairy. Only hit points and the animator are cached, so particle
		// systems, colliders and the trident controller keep whatever values they had before.
		if(m_rootObject != null)
		{
			if(Application.isPlaying)
				GameObject.Destroy(m_rootObject); 	// Destroy previous gameObject
			else
				GameObject.DestroyImmediate(m_rootObject); 	// Destroy previous gameObject
		}

		if(value != null)
		{
			
			m_rootObject = new GameObject(); //new gameobject
			
			m_gameObj = (GameObject)GameObject.Instantiate(value.getCustomGameObjectMaster(fairyTemplate));
			m_gameObj.transform.parent = m_rootObject.transform;
			
			m_hitpoints = value.HitPoints;
			
			m_animator = m_gameObj.GetComponent<Animator>();
		}

		m_interactiveObjectTemplate = value;
	}
	
	public void destroyGameObjects()
	{
		// Destroying the root also removes the prefab instance, since the instance is its child.
		if(m_rootObject != null)
		{
			if(Application.isPlaying)
				GameObject.Destroy(m_rootObject); 	// Destroy previous gameObject
			else
				GameObject.DestroyImmediate(m_rootObject); 	// Destroy previous gameObject
		}
	}
	
	public void findRenderers(GameObject gameObj)
	{
		// The shared material is recorded before .material is read, because reading .material
		// gives the renderer its own material instance. That instance's shader becomes
		// Transparent/Diffuse so setAlpha can fade it, and reset later restores the recorded
		// material.
		if(gameObj.renderer != null && gameObj.renderer.sharedMaterial != null)
		{
			m_renderers.Add(gameObj.renderer);
			m_originalMaterials.Add(gameObj.renderer.sharedMaterial);
			
			gameObj.renderer.material.shader = Shader.Find("Transparent/Diffuse");
		}
			
		for(int i = 0; i < gameObj.transform.childCount; i++)
		{
			// Children named Obstacle_Trident_ImpactParticles, and everything below them, are left
			// out of the fade.
			if(gameObj.transform.GetChild(i).gameObject.name != "Obstacle_Trident_ImpactParticles")
				findRenderers(gameObj.transform.GetChild(i).gameObject);
		}
		
	}

	public void Collide (float gameTime)
	{
		m_collided = true;
		playSound(m_interactiveObjectTemplate.SFXCollect);

		// Animated items other than eels play Attack and start fading 0.5 later; all others start
		// fading at gameTime. Marking the item Dead afterwards also disables its colliders.
		if (m_animator != null && m_animator.runtimeAnimatorController != null  && m_interactiveObjectTemplate.ObjectType != IOTemplate.IOType.Eel) {
			m_animator.SetTrigger("Attack");
			startFade(gameTime+0.5f);
		}
		else
		{
			startFade(gameTime);
		}
		
		Dead = true;
	}
	
	public void reset() {
		m_gameObj.SetActive(true);
		colliderActive(true);

		// Swapped materials are put back and both lists are emptied, so a later fade records them
		// afresh.
		if(m_dead)
		{
			for(int i = 0; i < m_renderers.Count; i++)
			{
				m_renderers[i].material = m_originalMaterials[i];
			}
			
			m_originalMaterials.Clear();
			m_renderers.Clear();
		}

		m_activeSlot = m_originalSlot;
		float x = ((m_originalSlot % 3)-1) * Common.XSEPARATION;
		float y = (3-(m_originalSlot/3 )-1) * Common.YSEPARATION;
		m_rootObject.transform.localPosition = new Vector3(x,y, 0f);
		
		m_fadingStart = 0f;
		
		// Removing the AudioSource makes the next playSound add a new one.
		if(m_audioSource != null)
		{
			GameObject.Destroy(m_audioSource);
			m_audioSource = null;
		}
		
		m_dead = m_collided = false;
		m_hitpoints = m_interactiveObjectTemplate.HitPoints;
		// Clearing the chunks and timers lets wantsToMoveTo start picking from the path again as
		// if the object were new.
		m_activeChunk = m_nextChunk = null;
		m_lastUpdate = m_lastPC = 0f;
	}
	
	public void playSound(string soundName)
	{
		// The first sound adds an AudioSource to the root and later ones reuse it; reset removes it.
		if(m_audioSource == null)
			m_audioSource = m_rootObject.AddComponent<AudioSource>();
		
		// Zero removes the Doppler pitch shift as the object moves.
		m_audioSource.dopplerLevel = 0f;

		// Nothing plays for a null name or when sound effects are off. The clip is loaded from
		// SoundFX/ on each play.
		if (soundName != null && AudioManager.SFXOn) {
			m_audioSource.clip = Resources.Load("SoundFX/"+soundName) as AudioClip;
			
			m_audioSource.Play();
		}
	}
	
	public GameObject collect (float gameTime)
	{
		// Unlike Collide, the object disappears at once with no fade. The hidden instance is
		// returned to the caller.
		m_gameObj.SetActive(false);

		playSound(m_interactiveObjectTemplate.SFXCollect);
		
		Dead = true;
		
	    return m_gameObj;
	}
	
	public void colliderActive(bool active)
	{
		if(m_colliders != null)
			for(int i = 0; i < m_colliders.Length; i++)
				m_colliders[i].enabled = active;

	}
	
	public void startFade(float gameTime)
	{
		m_fadingStart = gameTime;

		findRenderers(m_gameObj);
	}
	
	public bool hit()
	{
		// Example: with 2 template hit points, the first hit leaves 1 and returns false, and the
		// second leaves 0 and returns true. A template without hitpoints has 0, so the first hit
		// kills.
		m_hitpoints--;
		if(m_hitpoints < 1)
		{
			if (m_animator != null && m_animator.runtimeAnimatorController != null) {
				m_animator.SetTrigger("Died");
			}

			Dead = true;
			
			if(m_interactiveObjectTemplate.SFXDeath != null)
				playSound(m_interactiveObjectTemplate.SFXDeath);
		}
		else
		{
			if (m_animator != null && m_animator.runtimeAnimatorController != null) {
				m_animator.SetTrigger("Take Damage");
			}
			
			playSound(m_interactiveObjectTemplate.SFXHit);
		}
		
		return Dead;
	}

	public void setAlpha(GameObject gameObj, float value)
	{
		for(int i = 0; i < m_renderers.Count; i++)
		{
			// Multiplying a Color by a float scales all four channels, so the object darkens as
			// well as becoming transparent. A value of 1 restores the original colour.
			m_renderers[i].material.color = m_originalMaterials[i].color * value;
		}
	}
	
	public void update (float gameTime, float nonPausingGameTime, float cameraDistance)
	{
		// Exactly one branch runs per call: fading, dead, or moving with the particle and trident
		// checks. Fading uses nonPausingGameTime. A t at or below 0, as during Collide's 0.5
		// delay, changes nothing yet, and t = 0.2 gives alpha (0.5-0.2)/0.5 = 0.6.
		if(m_fadingStart > 0f)
		{
			float t = nonPausingGameTime - m_fadingStart;
			if(t > 0.5f)
			{
				m_gameObj.SetActive(false);
				m_fadingStart = 0;
			}
			else if(t > 0f)
			{
				setAlpha(m_gameObj, (0.5f-t)/0.5f);
			}
		}
		else if(Dead)
		{
			m_activeChunk = null;
		}
		else
		{
			if(m_activeChunk != null)
			{
				// Example: chunk start 0.5, duration 1, total length 2 and gameTime 5.0 give
				// (1.0-0.5)/1 = 0.5, halfway between the start and end points.
				float pc = ((gameTime % m_iOPathTemplate.TotalLength) - m_activeChunk.m_startTime)/m_activeChunk.m_duration;
				
				Vector3 newPosition;
	
				// Reaching 1, or getting a fraction smaller than the last one after path time
				// wraps, snaps the object to the end point and frees it to pick its next chunk.
				if(pc >= 1f || m_lastPC > pc)
				{
					newPosition = m_endPoint;
					m_activeChunk = null;
					m_lastPC = 0f;
				}
				else
				{
					newPosition = m_startPoint + ((m_endPoint - m_startPoint)*pc);
			
					m_lastPC = pc;			
				}

				m_rootObject.transform.localPosition = newPosition;
			}
			
			{
				// Particle hider

				if(cameraDistance > 70f || cameraDistance < -10f)
				{
					if(!m_hideParticles && particleSystems != null)
					{
						for(int i = 0; i < particleSystems.Length; i++)
						{
							particleSystems[i].Stop(true);
						}
								
						m_hideParticles = true;
					}
				}
				else if(cameraDistance < 70f && cameraDistance > -10f)
				{
					if(m_hideParticles && particleSystems != null)
					{
						for(int i = 0; i < particleSystems.Length; i++)
						{
							particleSystems[i].Play(true);
						}
						
						m_hideParticles = false;
					}
				}
				
				// Below a distance of 50, the trident is set off once; the flag is not cleared
				// here.
				if(cameraDistance < 50f && m_TridentController != null && !m_TridentController.m_setOff)
				{
					m_TridentController.m_setOff = true;
				}
			}
		}
	}
	
	// Picks the next path chunk and returns the slot this IO wants to move to, or -1
	internal int wantsToMoveTo (float gameTime)
	{
		// A zero TotalLength is rejected before the modulo below, which would otherwise divide by
		// zero.
		if(m_iOPathTemplate == null || m_iOPathTemplate.TotalLength == 0f || Dead || m_rootObject == null) return -1;
		
		if(m_activeChunk != null)
		{
			// During a move only the time is tracked, so a chunk whose start passes mid-move is
			// skipped rather than fired afterwards.
			m_lastUpdate = gameTime % m_iOPathTemplate.TotalLength;
			return -1;
		}
		
		gameTime %= m_iOPathTemplate.TotalLength;
		
		// When path time wraps, m_lastUpdate is shifted below zero so a chunk starting at 0 still
		// counts as newly reached. With a total of 2, a last time of 1.9 and a current time of
		// 0.05, it becomes -0.1, which is not past start 0.
		if(m_lastUpdate > gameTime)
			m_lastUpdate -= m_iOPathTemplate.TotalLength;
		
		m_nextChunk = m_iOPathTemplate.getChunk(gameTime);
		
		// There is no move unless the current chunk started since the previous check; m_lastUpdate
		// is still advanced.
		if(m_nextChunk == null || m_lastUpdate > m_nextChunk.m_startTime)
		{
			m_lastUpdate = gameTime;
			return -1;
		}

		int newDir = m_nextChunk.m_dir;

		// X chunks pick a random direction from 1 to 4, since the integer Random.Range excludes
		// its upper bound.
		if(newDir == 0)
			newDir = Random.Range(1,5);
		
		// The chunk is consumed here even if the move below turns out to be blocked.
		m_lastUpdate = gameTime;
		
		bool animating = false;
		
		// Slots run from 0 to 8, row by row, and a move is allowed only if the target stays on the
		// grid. For example, right from slot 4 gives 5, but right from slot 5 is blocked. Blocked
		// moves and unknown directions set Direction to -1 on the animator and return -1.
		switch(newDir)
		{
		case 1:	// up
			if(m_activeSlot > 2)
			{
				m_requestedMoveDir = 0;
				return m_activeSlot-3;
			}
			animating = true;
			break;
		case 2:	// right
			if(m_activeSlot % 3 < 2)
			{
				m_requestedMoveDir = 2;
				return m_activeSlot+1;
			}
			animating = true;
			break;
		case 3:	// down
			if(m_activeSlot < 6)
			{
				m_requestedMoveDir = 4;
				return m_activeSlot+3;
			}
			animating = true;
			break;
		case 4:	// left
			m_requestedMoveDir = 6;
			if(m_activeSlot % 3 > 0)
			{
				return m_activeSlot-1;
			}
			animating = true;
			break;
		case -1:	// no moves possible
			animating = true;
			break;
		}
		
		if(animating && m_animator != null)
		{
			m_animator.SetInteger("Direction", -1);
		}

		return -1;
	}
	
	// Moves the iO model into its new destination position
	internal void beginMovingTo(float gameTime, int newSlot)
	{
		if(m_animator != null)
			m_animator.SetInteger("Direction",m_requestedMoveDir);
		
		// Must follow a wantsToMoveTo call that returned a slot, since that call filled
		// m_nextChunk. The start point is the current position, which is a slot position because
		// moves begin only when no chunk is active.
		m_activeChunk = m_nextChunk;
		m_nextChunk = null;
		
		m_startPoint = m_rootObject.transform.localPosition;
		
		float x = ((newSlot % 3)-1) * Common.XSEPARATION;
		float y = (3-(newSlot/3 )-1) * Common.YSEPARATION;
		
		m_endPoint = new Vector3(x, y, 0f);
		
		// The target slot is claimed when the move starts, not when it ends.
		m_activeSlot = newSlot;
		
		m_lastPC = 0f;
	}
}
