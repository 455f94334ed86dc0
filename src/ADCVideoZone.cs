using UnityEngine;

/// <summary>
/// Holds one video zone id together with the type of that zone.
/// </summary>
public class ADCVideoZone
{
	public ADCVideoZoneType		zoneType;
	public string				zoneId = string.Empty;

	public ADCVideoZone( string newZoneId, ADCVideoZoneType newVideoZoneType )
	{
		zoneId = newZoneId;
		zoneType = newVideoZoneType;
	}
}
