/*
 * Holds one Facebook user's id, names and picture, read from a JSON object, and fetches the
 * picture over HTTP. getPicture starts an asynchronous request, and its callback stores the raw
 * bytes and sets a finished flag. updateDownload is polled each frame and turns those bytes into a
 * texture, so the callback only touches the byte array and the flags. MaxLevel and StartLoad are
 * set from outside.
 */
using UnityEngine;
using System.Net;
using Alnero;
using System;
using Facebook;

public class FaceBookProfile 
{
	string m_name;
	string m_facebookID;
	string m_firstName;
	byte[] m_pictureByteArray;
	string m_pictureURL;
	bool m_downloadAttempted;
	bool m_downloadFinished;
	/// <summary>
	/// Time.time when getPicture ran; updateDownload measures its 20-second limit from this value.
	/// </summary>
	float m_startLoad;
	Texture2D m_image;
	int m_maxLevel;
	
	public FaceBookProfile(Boomlagoon.JSON.JSONObject defintion)
	{
		//name, picture
		m_facebookID = defintion.GetString("id");
		m_name = defintion.GetString("name");
		// first_name and the nested picture.data.url are optional, and the field stays null when
		// either is absent. A null URL makes getPicture finish at once without sending a request.
		if(defintion.ContainsKey("first_name"))
		{
			m_firstName = defintion.GetString("first_name");
		}
		if(defintion.ContainsKey("picture"))
		{
			Boomlagoon.JSON.JSONObject picture = defintion.GetObject("picture");
			if(picture.ContainsKey("data"))
			{
				Boomlagoon.JSON.JSONObject data = picture.GetObject("data");
				if(data.ContainsKey("url"))
				{
					// Replaces the literal backslash-slash sequences left in the URL string with
					// plain slashes.
					m_pictureURL = data.GetString("url").Replace("\\/", "/");
				}
			}	
		}
		Common.logDebug( m_facebookID + "," + m_name + "," + m_firstName);
	}
	
	public float StartLoad 
	{
		get { return m_startLoad; }
		set { m_startLoad = value; }
	}
	
	public string FacebookID
	{
		get{return m_facebookID;}
		set{m_facebookID = value;}
	}
	
	public string Name
	{
		get{return m_name;}
		set{m_name = value;}
	}
	
	public string FirstName
	{
		get{return m_firstName;}
		set{m_firstName = value;}
	}
	
	public Texture2D Image
	{
		get{return m_image;}
		set{m_image = value;}
	}
	
	public int MaxLevel
	{
		get{return m_maxLevel;}
		set{m_maxLevel = value;}
	}
	
	public bool DownloadAttempted
	{
		get{return m_downloadAttempted;}
		set{m_downloadAttempted = value;}
	}
	
	public void getPicture()
	{
		Common.logDebug("getting picture " + m_pictureURL);
		m_downloadAttempted = true;
		m_startLoad = Time.time;
		// With no URL the download counts as finished with no bytes, so updateDownload returns
		// true and leaves Image null.
		if(m_pictureURL == null)
		{
			m_downloadFinished = true;
			return;
		}
		
		HttpWebRequest reqPicture = (HttpWebRequest)WebRequest.Create(m_pictureURL);
		reqPicture.BeginGetResponse(new AsyncCallback(FinishWebRequest), reqPicture);
	}
	
	/// <summary>
	/// Runs as the BeginGetResponse callback, off Unity's main thread, so it only stores bytes and
	/// the texture is built later in updateDownload. Any exception is logged, and the finished flag
	/// is set either way.
	/// </summary>
	void FinishWebRequest(IAsyncResult result) 
	{
		HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
		try 
		{
			using(HttpWebResponse response = (HttpWebResponse) webRequest.EndGetResponse(result))
			if(response.StatusCode == HttpStatusCode.OK)
			{
				System.IO.Stream imgStream = response.GetResponseStream();
				System.IO.BinaryReader br = new System.IO.BinaryReader(imgStream);
				if(response.ContentLength < 0)
				{
					// Without a length (a chunked answer) the whole stream is read here.
					System.IO.MemoryStream whole = new System.IO.MemoryStream();
					imgStream.CopyTo(whole);
					m_pictureByteArray = whole.ToArray();
				}
				else
				{
					m_pictureByteArray = new byte[response.ContentLength];
				}
				int offset = 0;
				// Read may return fewer bytes than asked for, so the loop keeps reading from
				// offset until the array is full or the stream ends.
				while(offset < m_pictureByteArray.Length)
				{
					int read = br.Read(m_pictureByteArray, offset, m_pictureByteArray.Length - offset);
					if(read <= 0)
					{
						break;
					}
					offset += read;
				}
				Common.logDebug("downloaded image for " + m_name);
			}
		} 
		catch (Exception ex) 
		{
			Debug.LogError("error " + ex);
		}
		m_downloadFinished = true;
	}
	
	/// <summary>
	/// Returns true once the callback has finished, or once 20 seconds have passed since StartLoad
	/// without it finishing. When it finishes with bytes, they are decoded with LoadImage, which
	/// resizes the 4x4 texture to the image's size.
	/// </summary>
	public bool updateDownload()
	{
		if(m_downloadFinished)
		{
			if(m_pictureByteArray != null)
			{
				m_image = new Texture2D(4, 4);
				m_image.LoadImage(m_pictureByteArray);
				Common.logDebug("created picture texture for " + m_name);
			}
			return true;
		}
		else
		{
			if(Time.time - m_startLoad > 20)
			{
				return true;
			}
		}
		return false;
		
	}
	
	
}
