/*
 * Keeps one scene object whose GameObjectCache pool receives preloaded, inactive copies of unit
 * visuals, effects and audio. Create, or the first Awake, sets the shared instance and pool. Load
 * then starts one asynchronous Resources load per requested copy and counts them down in
 * _pendingCount. When the count reaches zero, it initializes the pool and calls the callback.
 * RemoveResources destroys pooled copies of a unit's resources unless an excepted unit also uses
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Game
{
	public class ResourceCache : MonoBehaviour
    {
        protected static ResourceCache _instance;
		protected static GameObjectCache _objPool;
		protected static ResourceLinks _links;

		protected static bool _needUpdatePrefab = false;

		/// <summary>
		/// The value is -1 before any load and 99999 after Create, so LoadingFinished stays false
		/// until Load sets the real total; it is 0 once every copy has arrived.
		/// </summary>
		protected int _pendingCount = -1;

        public static ResourceCache Instance
        {
            get
            {
                return _instance;
            }
        }

		public static GameObjectCache Pool
		{
			get{
				return _objPool;
			}
		}

		public static ResourceLinks Links
		{
			get{
				// Created lazily from the ResourceLinks prefab on first access and reused after
				// that.
				if (_links == null) 
				{
					_links = (GameObject.Instantiate(Resources.Load("ResourceLinks")) as GameObject).GetComponent<ResourceLinks> ();
				}
				return _links;
			}
		}

		public static void UpdateResourceLinks(string link, string name)
		{
		}

        private void Awake()
        {
            // Only an Awake that runs while no pool exists claims the instance; later ones leave
            // the static fields alone.
            if (_objPool == null)
            {
                _instance = this;
				_objPool = _instance.gameObject.GetComponent<GameObjectCache> ();
            }

        }

		private void OnApplicationQuit()
		{
		}

		public static void Create()
		{
			if (_instance != null) {
				return;
			}
			_instance = (GameObject.Instantiate (Resources.Load ("ResourceCache")) as GameObject).GetComponent<ResourceCache> ();
			_objPool = _instance.gameObject.GetComponent<GameObjectCache> ();
			_instance._pendingCount = 99999;
		}

		public bool LoadingFinished
		{
			get{
				return (_pendingCount == 0);
			}
		}

		public void Load(Dictionary<string,int>objDic,Action callback,bool preloadAudio = true)
        {
			if (_instance == null) {
				Create ();
			}
            // add audio sources
            if (preloadAudio)
            {
                // When preloadAudio is true, ten inactive AudioSource objects are added as
                // children on every Load call.
                for (int i = 0; i < 10; i++)
                {
					GameObject obj = GameObject.Instantiate(Resources.Load("AudioSource")) as GameObject;

                    obj.name = "pp_audio_source";
                    obj.transform.SetParent(this.transform);
                    obj.SetActive(false);
                }
            } 

            

			// The total is computed before any coroutine starts; for example, two keys with counts
			// 2 and 1 give 3 and launch 3 loads.
			_pendingCount = 0;
            foreach (var kvp in objDic)
            {
                _pendingCount += kvp.Value;
            }           
            // With nothing to load, the pool is initialized and the callback runs at once, since
            // no coroutine would ever bring the count down to zero.
            if (_pendingCount == 0)
            {
                _objPool.Initialize();
                if (callback != null)
                    callback();
            }
            float beginTime = Time.timeSinceLevelLoad;
            Debug.Log("Begining loading resources, total count: " + _pendingCount);
            foreach (var kvp in objDic)
            {
                for (int i = 0; i < kvp.Value; ++i)
                {
                    string path = string.Empty;
                    // The folder is chosen by key prefix: keys starting with 'P' or 'E' load from
                    // UnitVisuals, keys starting with 'audio' from Audios, and anything else from
                    // Effects.
                    if (kvp.Key.StartsWith("P") || kvp.Key.StartsWith("E"))
                    {
                        path = "UnitVisuals/"+ kvp.Key;
                    }
                    else if(kvp.Key.StartsWith("audio"))
                    {
                        path = "Audios/" + kvp.Key;
                    }else
                    {
                        path = "Effects/" + kvp.Key;
                    }

					StartCoroutine(LoadAsyncAsset (path, (object asset,string objName) => {
						if(asset == null)
						{
							Debug.LogError("asset is not exit!" + path);
						}
						GameObject gameObj = null;
						// Paths containing 'audio' are wrapped in a new AudioSource instance
						// holding the clip; a missing non-audio asset leaves gameObj null and adds
						// nothing, but the count still drops.
						if(path.Contains("audio"))
						{
                            
							gameObj = GameObject.Instantiate(Resources.Load("AudioSource")) as GameObject;
							AudioSource source = gameObj.GetComponent<AudioSource>();
							source.clip = asset as AudioClip;
						} else if(asset != null)
						{
							gameObj = GameObject.Instantiate(asset as GameObject);
						}

						if(gameObj != null)
						{
							// Each copy is named after the last path segment and parked inactive
							// under this object.
							gameObj.name = objName;
							gameObj.transform.SetParent(this.transform);
							gameObj.SetActive(false);
						}
						_pendingCount -= 1;
						if (_pendingCount == 0)
						{
							Debug.Log("Loading resources finished, costed time : " + (Time.timeSinceLevelLoad - beginTime) + "s");

							_objPool.Initialize();

							if (callback != null)
								callback();
						}
					}));
                }
            }
        }

		IEnumerator LoadAsyncAsset(string path,Action<object,string> callback)
        {
			Debug.Log ("loading object: " + path);
			var resReq = Resources.LoadAsync(path);
			// Polls once per frame until the async request completes.
			while (resReq.isDone == false) 
			{
				yield return 0;
			}
			// The name is the text after the last '/' or, failing that, the last '\\'; with
			// neither, LastIndexOf returns -1 and the whole path is kept.
			int lindex = path.LastIndexOf ("/");
			if (lindex < 0) 
			{
				lindex = path.LastIndexOf ("\\");
			}
			string objname = path.Substring (lindex+1);
			if (callback != null) 
			{
				callback (resReq.asset, objname);
			}
			
        }

		public void Clear()
		{
			Pool.Clear ();
		}

		public void RemoveResources(UnitData unit,List<UnitData> excepts)
		{
			var dic = unit.ResourceDic;

			// A resource is kept when any unit in excepts also lists it; otherwise every pooled
			// copy under that name is destroyed and its entry removed.
			foreach(var kvp in dic)
			{
				string resName = kvp.Key;
				if (excepts != null) 
				{
					bool skip = false;
					foreach(var ex in excepts)
					{
						if (ex.ResourceDic.ContainsKey (resName)) 
						{
							skip = true;
							break;
						}
					}
					if (skip) 
					{
						continue;
					}
				}

				if (Pool.Dic.ContainsKey (resName)) 
				{
					var list = Pool.Dic [resName];
					for (int i = 0; i < list.Count; i++) {
						Destroy (list [i]);
					}
					Pool.Dic.Remove (resName);	
				}

			}
		}

    }
}
