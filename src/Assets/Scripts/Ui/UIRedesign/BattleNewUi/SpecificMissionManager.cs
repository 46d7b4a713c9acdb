/*
 * On Awake, instantiates the prefabs listed for the current mission id as children of this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecificMissionManager : MonoBehaviour
{
    [SerializeField]
    private List<SpecificMissionData> data;

    private void Awake()
    {
        var missionId = GameController.Settings.Mission.Id;
        
        // Every entry with a matching id is used, so two entries for one mission both spawn; no
        // match spawns nothing.
        foreach (var dataElement in data)
        {
            if (dataElement.MissionId == missionId)
            {
                foreach (var prefab in dataElement.Prefabs)
                {
                    var instance = Instantiate(prefab);
                    // Passing false keeps the prefab's local position, rotation and scale relative
                    // to this parent.
                    instance.transform.SetParent(transform, false);
                }
            }
        }
    }

    [System.Serializable]
    private class SpecificMissionData
    {
        [SerializeField]
        private int missionId;
        
        [SerializeField]
        private List<MonoBehaviour> prefabs;

        public int MissionId
        {
            get { return missionId; }
        }

        public List<MonoBehaviour> Prefabs
        {
            get { return prefabs; }
        }
    }
}
