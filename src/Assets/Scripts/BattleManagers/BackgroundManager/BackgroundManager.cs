/*
 * Builds a battle's scenery from the mission's set. Init loads the dependent asset bundles and the
 * set's own bundle, keeps the returned resources, then creates four parallax layers and the
 * background and foreground prefabs. Each parallax layer gets a container of horizontally tiled
 * copies of one sprite, chosen by a fixed key and drawn at a fixed sorting order; the tiled width
 * is stored in the layer's Shift for placing further copies. A missing parallax sprite is reported
 * and skipped, while a missing background or foreground prefab throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundManager : MonoBehaviour
{
       /// <summary>
       /// Sorting orders rise from sky to road, so the sky draws behind every other layer and the
       /// road in front of the other three.
       /// </summary>
       public const int SkyLayerOrder = -105;
       public const int FarForestsLayerOrder = -104;
       public const int ForestsLayerOrder = -103;
       public const int RoadsLayerOrder = -102;
       
       public const string KeySky = "part0";
       public const string KeyFarForest = "part1";
       public const string KeyForest = "part2";
       public const string KeyRoad = "road";
       
       private SetBattleResourcesScriptable resources;

       private MissionInfo mission;
       
       private List<ParallaxObject> parallaxObjects = new List<ParallaxObject>();
       
    [SerializeField] private Transform skyTransform;
    [SerializeField] private Transform farForestsTransform;
    [SerializeField] private Transform forestsTransform;
    [SerializeField] private Transform roadsTransform;
    [SerializeField] private Transform backgroundTransform;
    [SerializeField] private Transform foregroundTransform;
    [SerializeField] private List<BackgroundBundlesDependencies> dependencies;

    public Transform Sky
    {
        get { return skyTransform; }
    }

    public Transform FarForest
    {
        get { return farForestsTransform; }
    }

    public Transform Forest
    {
        get { return forestsTransform; }
    }

    public void Init(MissionInfo mission)
    {
        this.mission = mission;
        // Dependency bundles are loaded with false as the second argument, before the set's own
        // bundle, whose result becomes resources.
        foreach (var dependency in dependencies)
        {
            if (dependency.NeedForSet(mission.SetId))
            {
                GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(dependency.Key, false);
            }
        }
        // The set's bundle is named by the set id as text, e.g. set 3 loads bundle "3".
        resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(mission.SetId.ToString(), true);
        parallaxObjects.Add(new ParallaxObject(SkyLayerOrder, KeySky, skyTransform));
        parallaxObjects.Add(new ParallaxObject(FarForestsLayerOrder, KeyFarForest, farForestsTransform));
        parallaxObjects.Add(new ParallaxObject(ForestsLayerOrder, KeyForest, forestsTransform));
        parallaxObjects.Add(new ParallaxObject(RoadsLayerOrder, KeyRoad, roadsTransform));
        foreach (var prlxObject in parallaxObjects)
        {
            // Only copy 0 is built here, so each layer's container sits at local x 0.
            InstantiateParallaxObjects(mission.SetId, prlxObject, 0);
        }
        InstantiateGroundsPrefabs(mission.BackgroundName, mission.ForegroundName, 0f);
    }

    private void InstantiateParallaxObjects(int setId, ParallaxObject prlxObject, int copyNum)
    {
        // The container is named after the layer transform. copyNum times Shift places copy n one
        // tiled width to the right of copy n-1, and because Shift is 0 until copy 0 finishes, copy
        // 0 always sits at x 0.
        var obj = new GameObject(prlxObject.SelfTransform.name);
        obj.transform.SetParent(prlxObject.SelfTransform, false);
        obj.transform.localPosition = Vector3.right * copyNum * prlxObject.Shift;
        var sprite = resources.Parallax.GetSprite(prlxObject.Key);

        // A missing sprite shows a native alert and logs an error, leaving an empty container and
        // Shift at 0; Init goes on with the next layer.
        if (sprite == null)
        {
            var errText = "Parallax sprite '" + prlxObject.Key + "' was not found for setId: " + setId;
            NativeAlert.Instance.Show(errText, null, null, false);
            Debug.LogError(errText);
            return;
        }
        
        //  !!! set number of blocks for screens: 768 -> 1 block for screen - +1 for safety
        var spriteWidth =  (int)sprite.bounds.extents.x * 2;
        // Sums the tile widths and becomes the layer's Shift. The sprite width above casts extents
        // to int before doubling, so an extent of 150.6 gives 300.
        int objWidth = 0;
        // 768 / spriteWidth is integer division, truncated before Ceil. With a width of 300,
        // 768/300 is 2, so the loop makes 3 tiles at x 0, 300 and 600, for a total width of 900.
        for (int i = 0; i < ( (int)Mathf.Ceil( (float)(768 / spriteWidth) ) + 1 ); i++)
        {
            var currentObj = new GameObject();
            currentObj.name = i.ToString();
            currentObj.transform.SetParent(obj.transform, false);
            currentObj.transform.localPosition = new Vector3(i * spriteWidth, 0, 0);
            var spriteRenderer = currentObj.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            spriteRenderer.sortingOrder = prlxObject.LayerOrder;
            objWidth += spriteWidth;
        }
        // Only the first copy records the total width as Shift, e.g. 900 in the example above.
        if (copyNum == 0)
        {
            prlxObject.Shift = objWidth;
        }
    }
    
    private void InstantiateGroundsPrefabs(string backgroundName, string foregroundName, float shift)
    {
        var background = resources.Backgrounds.GetPrefab(backgroundName);
        // Both prefabs sit at local x equal to shift, which Init passes as 0. A missing background
        // throws before the foreground is looked up.
        if (background != null)
        {
            var bg = Instantiate(background);
            bg.transform.SetParent(backgroundTransform, false);
            bg.transform.localPosition = Vector3.right * shift;
            
            // Background renderers get red and foreground renderers blue through
            // BattleDebugEffects.
            BattleDebugEffects.Instance.SetColorForRenderers(bg, Color.red);
        }
        else
        {
            throw new System.Exception("Not found Background: " + backgroundName + "; Mission: " + mission.Id);
        }
        
        var foreground = resources.Foregrounds.GetPrefab(foregroundName);
        if (foreground != null)
        {
            var fg = Instantiate(foreground);
            fg.transform.SetParent(foregroundTransform, false);
            fg.transform.localPosition = Vector3.right * shift;
            
            BattleDebugEffects.Instance.SetColorForRenderers(fg, Color.blue);
        }
        else
        {
            throw new System.Exception("Not found Foreground: " + foregroundName + "; Mission: " + mission.Id);
        }
    }
        
    private void OnDestroy()
    {
        // Drops the reference to the loaded set resources when this component is destroyed.
        resources = null;
    }

    /// <summary>
    /// One parallax layer: its sorting order, its sprite key, the transform its containers go
    /// under, and Shift, the tiled width written by copy 0.
    /// </summary>
    private class ParallaxObject
    {
        public ParallaxObject(int layerOrder, string key, Transform parent)
        {
            LayerOrder = layerOrder;
            Key = key;
            SelfTransform = parent;
            Shift = 0;
        }

        public int LayerOrder { get; private set; }

        public string Key { get; private set; }

        public Transform SelfTransform { get; private set; }

        public int Shift { get; set; }
    }
}
