/*
 * Builds the layered battle backdrop for a mission or an event mode. Each Init method loads a
 * resource bundle, tiles parallax sprites horizontally under the layer transforms, and
 * instantiates the named background and foreground prefabs. Parallax layers get fixed negative
 * sorting orders, with the sky furthest back. MaxHeight keeps the tallest parallax sprite seen
 * across all Init calls. A missing parallax sprite shows an alert and skips that layer, while a
 * missing ground prefab throws.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Serialized pairing of a bundle key with the set numbers that need it. NeedForSet is a linear
/// search of that list.
/// </summary>
[Serializable]
public class BackgroundBundlesDependencies {
	public string Key {
		get { return key; }
	}

	public bool NeedForSet(int set) {
		return sets.Contains(set);
	}

	[SerializeField]
	string key;

	[SerializeField]
	List<int> sets;
}

public class BackgroundManager : MonoBehaviour {
	#region layers
	/// <summary>
	/// Sorting orders for the parallax sprites. Lower values draw behind higher ones, so among
	/// these four the sky is at the back and the roads are in front.
	/// </summary>
	public const int SkyLayerOrder = -105;
	public const int FarForestsLayerOrder = -104;
	public const int ForestsLayerOrder = -103;
	public const int RoadsLayerOrder = -102;
	#endregion

	#region  serialize_fields

	[SerializeField] private Transform skyTransform;
	[SerializeField] private Transform farForestsTransform;
	[SerializeField] private Transform forestsTransform;
	[SerializeField] private Transform roadsTransform;
	[SerializeField] private Transform backgroundTransform;
	[SerializeField] private Transform foregroundTransform;
	[SerializeField] private Transform levelTransform;

	#endregion


	#region public

	public Transform LevelTransform
	{
		get
		{
			return levelTransform;
		}
	}

	public Transform Sky {
		get {
			return skyTransform;
		}
	}

	public Transform FarForest {
		get {
			return farForestsTransform;
		}
	}

	public Transform Forest {
		get {
			return forestsTransform;
		}
	}

	/// <summary>
	/// Twice the truncated half-height of the tallest parallax sprite tiled so far. It starts at 0
	/// and only ever grows.
	/// </summary>
	public int MaxHeight { get; private set; }

	/// <summary>
	/// The road layer is always built. The sky and both forest layers are skipped in a sandstorm or
	/// in PvP mode. The ground prefabs come from the mission's own set bundle, looked up by the
	/// mission's background and foreground names.
	/// </summary>
	public void InitCampaign(MissionInfo mission) {
		var resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(mission.SetId.ToString());
		var parallaxList = new List<ParallaxObject>();
		var skyKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.Sky);
		var farForestsKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.FarForest);
		var forestsKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.Forest);
		var roadsKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.Road);
		parallaxList.Add(new ParallaxObject(RoadsLayerOrder, roadsKey, roadsTransform));
		if (mission.WeatherType != MissionInfo.WeatherTypes.Sandstorm && GameController.Settings.Mode != GameController.Mode.PvP) {
			parallaxList.Add(new ParallaxObject(SkyLayerOrder, skyKey, skyTransform));
			parallaxList.Add(new ParallaxObject(FarForestsLayerOrder, farForestsKey, farForestsTransform));
			parallaxList.Add(new ParallaxObject(ForestsLayerOrder, forestsKey, forestsTransform));
		}

		foreach (var parallaxObject in parallaxList) {
			InstantiateParallaxObject(resources, parallaxObject);
		}

		InstantiateGroundPrefab(resources.Backgrounds, mission.BackgroundName, backgroundTransform);
		InstantiateGroundPrefab(resources.Foregrounds, mission.ForegroundName, foregroundTransform);
	}

	public void InitCornFarm() {
		// The corn farm bundle exposes its set resources through Resources. Only a road and a
		// foreground are built here, with no background.
		var resources = GameController.Instance.AssetBundleLoaderCornFarmBase.LoadBundle("cornFarm").Resources;
		var roadsObject = new ParallaxObject(RoadsLayerOrder, "road", roadsTransform);
		InstantiateParallaxObject(resources, roadsObject);
		InstantiateGroundPrefab(resources.Foregrounds, "cornFarm1", foregroundTransform);
	}

	public void InitWallMart() {
		var bundleKey = "wallMart";
		var resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(bundleKey);

		var roadsObject = new ParallaxObject(RoadsLayerOrder, "road", roadsTransform);
		InstantiateParallaxObject(resources, roadsObject);
		InstantiateGroundPrefab(resources.Backgrounds, "wallMart1", backgroundTransform); ;
		InstantiateGroundPrefab(resources.Foregrounds, "wallMart1", foregroundTransform);
	}

	public void InitRage() {
		// Road and foreground only, with no background.
		var resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle("rage");

		var roadsObject = new ParallaxObject(RoadsLayerOrder, "road", roadsTransform);
		InstantiateParallaxObject(resources, roadsObject);
		InstantiateGroundPrefab(resources.Foregrounds, "rage1", foregroundTransform);
	}

	/// <summary>
	/// Road plus a sky layer, with no forest layers.
	/// </summary>
	public void InitXmas() {
		var resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle("xmas");

		var parallaxList = new List<ParallaxObject>();
		parallaxList.Add(new ParallaxObject(RoadsLayerOrder, "road", roadsTransform));
		parallaxList.Add(new ParallaxObject(SkyLayerOrder, "part0", skyTransform));

		foreach (var parallaxObject in parallaxList) {
			InstantiateParallaxObject(resources, parallaxObject);
		}

		InstantiateGroundPrefab(resources.Backgrounds, "xmas1", backgroundTransform);
		InstantiateGroundPrefab(resources.Foregrounds, "xmas1", foregroundTransform);
	}

	#endregion

	#region private

	/// <summary>
	/// Creates a holder named after the target layer and puts it under that layer, then fills the
	/// holder with side-by-side copies of one sprite.
	/// </summary>
	private void InstantiateParallaxObject(SetBattleResourcesScriptable resources, ParallaxObject prlxObject) {
		var gObject = new GameObject(prlxObject.SelfTransform.name);
		gObject.transform.SetParent(prlxObject.SelfTransform, false);
		var sp = resources.Parallax.GetSprite(prlxObject.Key);
		// When the sprite is missing, the empty holder object stays in the scene.
		if (sp == null) {
			string errDescr = string.Format("Parallax sprite '{0}' was not found.", prlxObject.Key);
			NativeAlert.Instance.Show(errDescr);
			Debug.LogError(errDescr);
			return;
		}

		MaxHeight = (int)sp.bounds.extents.y * 2 >= MaxHeight ? (int)sp.bounds.extents.y * 2 : MaxHeight;
		// The step is the sprite's truncated half-width times two, so neighbouring copies touch
		// edge to edge.
		var step = (int)sp.bounds.extents.x * 2;

		// For example, a sprite 200 units wide gives a step of 200. 768 / 200 is integer division
		// and gives 3, Ceil keeps 3, and 4 copies are placed at x = 0, 200, 400 and 600.
		var instantiatedCount = (int)Mathf.Ceil(768 / step) + 1;
		for (int i = 0; i < instantiatedCount; i++) {
			var instanceGObject = new GameObject();
			instanceGObject.name = i.ToString();
			instanceGObject.transform.SetParent(gObject.transform, false);
			instanceGObject.transform.localPosition = new Vector3(i * step, 0, 0);
			var renderComponent = instanceGObject.AddComponent<SpriteRenderer>();
			renderComponent.sprite = sp;
			renderComponent.sortingOrder = prlxObject.LayerOrder;
		}
	}

	/// <summary>
	/// Places the prefab at the parent's local origin. A null lookup throws with the key in the
	/// message.
	/// </summary>
	private void InstantiateGroundPrefab(PrefabsHolder prefabsHolder, string key, Transform parent) {
		var prefab = prefabsHolder.GetPrefab(key);
		if (prefab != null) {
			var instance = UnityEngine.Object.Instantiate(prefab);
			instance.transform.SetParent(parent, false);
			instance.transform.localPosition = Vector3.zero;
		} else {
			throw new Exception(string.Format("Ground prefab \"{0}\" not found", key));
		}
	}

	#endregion

	/// <summary>
	/// One parallax layer: its sorting order, its sprite key in the bundle's Parallax holder, and
	/// the transform the tiles go under.
	/// </summary>
	private class ParallaxObject {

		public ParallaxObject(int layerOrder, string key, Transform parent) {
			this.LayerOrder = layerOrder;
			this.Key = key;
			this.SelfTransform = parent;
		}

		public int LayerOrder { get; private set; }
		public string Key { get; private set; }
		public Transform SelfTransform { get; private set; }
	}
}
