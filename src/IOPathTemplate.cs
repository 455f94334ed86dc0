/*
 * Turns path definitions from a text resource into timed direction steps and finds the step due at
 * a given time. IOPathTemplatesManager reads one template per line. IOPathTemplate splits each
 * line on '^' into id, name, step list and an optional difficulty (default 0.5), then builds one
 * IOPathChunk per comma-separated step. Each chunk starts where the earlier ones end, so chunks
 * are held in ascending start order, which getChunk depends on.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class IOPathChunk 
{
	public int m_dir;
	public float m_duration;
	public float m_startTime;
	
	static Dictionary<string, int> s_directionLookup;
	
	/// <summary>
	/// The first character picks the direction: U=1, R=2, D=3, L=4, X=0, and anything else -1. Any
	/// remaining text is the duration, which defaults to 0.5. Example: "R1.5" gives dir 2 and
	/// duration 1.5.
	/// </summary>
	public IOPathChunk (float startTime, string definition)
	{
		string dirString = definition.Substring (0, 1);
		switch(dirString)
		{
		case "U": m_dir = 1; break;
		case "R": m_dir = 2; break;
		case "D": m_dir = 3; break;
		case "L": m_dir = 4; break;
		case "X": m_dir = 0; break;
		default : m_dir = -1; break;
		}
		
		if(definition.Length > 1)
			m_duration = float.Parse(definition.Substring (1));
		else
			m_duration = 0.5f;
		
		m_startTime = startTime;
	}
}

public class IOPathTemplate 
{
	int m_id;
	string m_pathName;
	string m_pathString;
	float m_totalLength;
	public float m_difficulty;
	
	List<IOPathChunk> m_pathChunks = new List<IOPathChunk>();
	
	public IOPathTemplate (string definition)
	{
		string[] parts = definition.Split(new char[1]{'^'});
		
		m_id = int.Parse(parts[0]);
		
		m_pathName = parts[1];

		m_pathString = parts[2];

		if(parts.Length > 3)
			m_difficulty = float.Parse(parts[3]);
		else
			m_difficulty = 0.5f;
		
		string[] chunkDefinitions = m_pathString.Split(new char[1]{','},System.StringSplitOptions.RemoveEmptyEntries);
		
		m_totalLength = 0f;

		// Example: "U,R1,D" gives start times 0, 0.5 and 1.5 and a total length of 2.0.
		for(int i = 0; i < chunkDefinitions.Length; i++)
		{
			IOPathChunk chunk = new IOPathChunk(m_totalLength, chunkDefinitions[i]);
			m_totalLength += chunk.m_duration;
				
			m_pathChunks.Add(chunk);
		}
	}

	public string PathName {
		get { return m_pathName; }
		set { m_pathName = value; }
	}
	
	public float TotalLength {
		get { return m_totalLength; }
		set { m_totalLength = value; }
	}
	
	public float Difficulty {
		get { return m_difficulty; }
	}
	
	public int Id {
		get { return m_id; }
		set { m_id = value; }
	}

	public IOPathChunk getChunk(float time)
	{
		// Scanning backwards returns the latest chunk that has already started by the given time.
		// It returns null only when the time comes before the first start or there are no chunks.
		// With starts 0, 0.5 and 1.5, a time of 1.0 yields the second chunk.
		for(int i = m_pathChunks.Count-1; i > -1; i--)
		{
			if(m_pathChunks[i].m_startTime <= time)
				return m_pathChunks[i];
		}
		
		return null;
	}
}

public class IOPathTemplatesManager
{
	List<IOPathTemplate> m_IOPathTemplates = new List<IOPathTemplate>();
	
	public IOPathTemplatesManager()
	{
		TextAsset ta = Resources.Load("textfiles/path_templates") as TextAsset;
		
		StringReader sr = new StringReader(ta.text);
		
		string line;
		
		// Reading stops at the first empty line, so any lines after it are ignored.
		while((line = sr.ReadLine()) != null && line.Length > 0)
		{
			m_IOPathTemplates.Add(new IOPathTemplate(line));
		}
	}
	
	public List<IOPathTemplate> IOPathTemplates {
		get { return m_IOPathTemplates; }
		set { m_IOPathTemplates = value; }
	}
	
	public IOPathTemplate getTemplate(int iOPathTemplateID)
	{
		for(int i = 0; i < m_IOPathTemplates.Count; i++)
		{
			if(m_IOPathTemplates[i].Id == iOPathTemplateID)
			{
				return m_IOPathTemplates[i];
			}
		}
		
		return null;
	}
}
