/*
 * Loads item templates from a JSON text resource and holds each type's data: prefab, icon, sounds,
 * hit points, strength, slot lists and difficulty. IOTemplatesManager parses the "templates" array
 * into one IOTemplate per entry and finds templates by id with a linear search that returns the
 * first match or null. Each IOTemplate reads its required keys directly and its optional keys only
 * when present. It loads its icon at once and loads prefabs lazily, caching the last one loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class IOTemplate 
{
	int m_id;
	int m_hitPoints;
	string m_meshFilename;
	string m_customMeshFilename;
	bool m_hasCustomMesh = false;
	/// <summary>
	/// The numeric values are the IO_type numbers read from the JSON.
	/// </summary>
	public enum IOType {Nothing=0, Gem=1, Rock=2, Jellyfish=3, Mutant=4, Piranha=5, Heal=6, SpeedUp=7, SlowDown=8, Shield=9, MutantSpell=10, JellyfishSpell=11, PiranhaSpell=12, Bollabie=13, TimeFreeze=14, BossTritannus=15, Trident=16, Maelstrom=17, Eel=18};
	internal string m_iconFilename;
	string m_SFXCollect;
	string m_SFXHit;
	string m_SFXDeath;
	string m_SFXKill;
	Texture2D m_icon;
	GameObject m_gameObjectMaster;
	GameObject m_customGameObjectMaster;
	int m_flippedHorizontally;
	int m_strength;
	float m_difficulty;
	IOType m_objectType = IOType.Nothing;
	
	List<int> m_maskList = new List<int>();
	List<int> m_validSlots = new List<int>();
	
	public IOTemplate(JSONObject definition)
	{
		// template_id, mesh_filename, icon_filename, IO_type and flipped_horizontally are read
		// without a presence check. Missing optional keys leave the sounds null, hit points,
		// strength and difficulty at 0, and both slot lists empty.
		m_id = (int)definition.GetNumber("template_id");
		m_meshFilename = definition.GetString("mesh_filename");
		if (definition.ContainsKey ("custom_mesh_filename")) {
			m_customMeshFilename = definition.GetString("custom_mesh_filename");
			m_hasCustomMesh = true;
		}
		
		m_iconFilename = definition.GetString("icon_filename");
		m_icon = Resources.Load("Textures/"+m_iconFilename) as Texture2D;
		
		// The number is cast through int into IOType with no check that it matches a defined
		// member.
		m_objectType = (IOType)(int)definition.GetNumber("IO_type");
		
		m_flippedHorizontally = (int)definition.GetNumber("flipped_horizontally");

		if(definition.ContainsKey("sfx_death"))
			m_SFXDeath = definition.GetString("sfx_death");

		if(definition.ContainsKey("sfx_kill"))
			m_SFXKill = definition.GetString("sfx_kill");

		if(definition.ContainsKey("sfx_hit"))
			m_SFXHit = definition.GetString("sfx_hit");
		
		if(definition.ContainsKey("sfx_collect"))
			m_SFXCollect = definition.GetString("sfx_collect");
	
		if(definition.ContainsKey("hitpoints"))
			m_hitPoints = (int)definition.GetNumber("hitpoints");

		if(definition.ContainsKey("strength"))
			m_strength = (int)definition.GetNumber("strength");
	
		if(definition.ContainsKey("mask"))
		{	
			JSONArray maskArray = definition.GetArray("mask");
			for(int i = 0; i < maskArray.Length; i++)
			{
				int slot = (int)maskArray[i].Number;
				m_maskList.Add(slot);
			}
		}
		
		// This key contains a space. Its JSON numbers are truncated to int, as in the mask list
		// above.
		if(definition.ContainsKey("valid slots"))
		{	
			JSONArray validSlotsArray = definition.GetArray("valid slots");
			for(int i = 0; i < validSlotsArray.Length; i++)
			{
				int slot = (int)validSlotsArray[i].Number;
				m_validSlots.Add(slot);
			}
		}
		
		if(definition.ContainsKey("difficulty"))
		{
			m_difficulty = (float)definition.GetNumber("difficulty");
		}
	}
	
	public int Id {
		get { return m_id; }
		set { m_id = value; }
	}
	
	public int FlippedHorizontally {
		get { return m_flippedHorizontally; }
		set { m_flippedHorizontally = value; }
	}
	
	public List<int> MaskList {
		get { return m_maskList; }
		set { m_maskList = value; }
	}
	
	public List<int> ValidSlots {
		get { return m_validSlots; }
	}

	public bool HasCustomMesh {
		get { return m_hasCustomMesh; }
		set { m_hasCustomMesh = value; }
	}

	public float Difficulty {
		get { return m_difficulty; }
	}
	
	public GameObject GameObjectMaster {
		get { 
			// The prefab is loaded from Models/IOs/Prefabs/ on first access and cached. A failed
			// load leaves null, so the next access tries again.
			if(m_gameObjectMaster == null)
				m_gameObjectMaster = Resources.Load("Models/IOs/Prefabs/"+m_meshFilename) as GameObject; 
			
			return m_gameObjectMaster;
			
		}
		set { m_gameObjectMaster = value; }
	}
	
	public Texture2D Icon {
		get { return m_icon; }
		set { m_icon = value; }
	}
	
	public IOType ObjectType {
		get { return m_objectType; }
		set { m_objectType = value; }
	}
	
	public int Strength {
		get { return m_strength; }
		set { m_strength = value; }
	}
	
	public int HitPoints {
		get { return m_hitPoints; }
		set { m_hitPoints = value; }
	}
	
	public string SFXCollect {
		get { return m_SFXCollect; }
		set { m_SFXCollect = value; }
	}

	public string SFXHit {
		get { return m_SFXHit; }
		set { m_SFXHit = value; }
	}

	public string SFXDeath {
		get { return m_SFXDeath; }
		set { m_SFXDeath = value; }
	}

	public string SFXKill {
		get { return m_SFXKill; }
		set { m_SFXKill = value; }
	}
	
	/// <summary>
	/// Returns a random direction from 1 to 4 when a 0.1 boundary lies between the two times, each
	/// first reduced modulo 0.1; otherwise it returns -1. Example: 0.25 and 0.31 become about 0.05
	/// and 0.01. Since the first is larger, it is shifted to -0.05, which is at or below 0 while
	/// 0.01 is above 0, so a direction is returned. By contrast, 0.21 and 0.25 become 0.01 and 0.05
	/// and give -1.
	/// </summary>
	internal int getNewMove (float lastUpdate, float gameTime)
	{
		float iotime = 0.1f;
		lastUpdate %= iotime;
		gameTime %= iotime;
		
		if(lastUpdate > gameTime)
			lastUpdate -= iotime;
		
		if(lastUpdate <= 0f && gameTime > 0f)
		{
			return Random.Range(1,5);
		}
		
		return -1;
	}

	internal Object getCustomGameObjectMaster(FairyTemplate fairyTemplate)
	{
		// "<fairy name>" in the custom filename is replaced by the fairy's Name. The cached prefab
		// is reused while its name equals the resolved filename and is reloaded otherwise, so
		// switching fairies loads a new prefab.
		if(m_customGameObjectMaster == null || m_customGameObjectMaster.name != m_customMeshFilename.Replace("<fairy name>",fairyTemplate.Name))
		    m_customGameObjectMaster = Resources.Load("Models/IOs/Prefabs/"+m_customMeshFilename.Replace("<fairy name>",fairyTemplate.Name)) as GameObject; 
		
		return m_customGameObjectMaster;
	}
}

public class IOTemplatesManager
{
	List<IOTemplate> m_IOTemplates = new List<IOTemplate>();
	
	public IOTemplatesManager()
	{
		TextAsset ta = Resources.Load("textfiles/io_templates") as TextAsset;
		
		StringReader sr = new StringReader(ta.text);
		// The whole text is parsed as one JSON object, which must contain a "templates" array of
		// objects.
		string code = sr.ReadToEnd();		
		JSONObject root = JSONObject.Parse(code);
		JSONArray templatesArray = root.GetArray("templates");
		
		for(int i = 0; i < templatesArray.Length; i++)
		{
			m_IOTemplates.Add(new IOTemplate(templatesArray[i].Obj));
		}
	}

	public List<IOTemplate> IOTemplates {
		get { return m_IOTemplates; }
		set { m_IOTemplates = value; }
	}
	
	public IOTemplate getTemplate(int ioTemplateID)
	{
		for(int i = 0; i < m_IOTemplates.Count; i++)
		{
			if(m_IOTemplates[i].Id == ioTemplateID)
			{
				return m_IOTemplates[i];
			}
		}
		
		return null;
	}
}
