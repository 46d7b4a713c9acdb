/// <summary>
/// Global store of unit targeting data keyed by creature type. Adding data for a type that already
/// has an entry replaces the old entry, and asking for an unknown type returns
/// UnitTargetingInfo.Empty rather than failing.
/// </summary>
public class DataReader 
{
	private static DataReader instance = new DataReader();
	
	public DataReader() { }
	
	public static DataReader GetInstance() { return instance; }
	
	private System.Collections.Generic.Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo> unitTargetingInfos = new System.Collections.Generic.Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo>();

	public void AddUnitTargetingInfo(CreatureTemplate.CreatureType type, UnitTargetingInfo info)
	{
		unitTargetingInfos[type] = info;
	}

	public UnitTargetingInfo GetUnitTargetingInfo(CreatureTemplate.CreatureType type)
	{
		UnitTargetingInfo result;
		if (!unitTargetingInfos.TryGetValue(type, out result))
			result = UnitTargetingInfo.Empty;
		return result;
	}
}
