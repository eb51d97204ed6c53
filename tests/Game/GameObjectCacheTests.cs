/*
 * Every nested test class derives from Fixture, so xUnit builds a new fixture for each test: the
 * constructor writes JSON prefabs into a fresh temp folder, resets the engine, points
 * Engine.ResourcesRoot at that folder and calls ResourceCache.Create, and Dispose resets again,
 * restores the previous root and deletes the folder. The tests then reach the pool only through
 * ResourceCache.Pool. They check which folder a miss loads from, that inactive instances count as
 * free, how the pool grows, and how ResourceCache.Load, Clear and SoundManager use it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // ResourceCache.Pool (GameObjectCache): a key "name|link" hands out a free (inactive) child named name; on a miss it
    // loads one by ResourceCache's path rule (units from UnitVisuals/, sounds as an AudioSource with the clip Audios/name,
    // the rest from Effects/) and keeps it. The prefabs are written for the test; the pool is made by ResourceCache.Create.
    public class GameObjectCacheTests
    {
        /// <summary>
        /// the part before "|" is the prefab name and the name of the pooled child; the tests key
        /// Pool.Dic by that part alone.
        /// </summary>
        const string Effect = "eft_pooltest|Battle";

        public abstract class Fixture : IDisposable
        {
            /// <summary>
            /// a new GUID for each fixture keeps separate tests from sharing or deleting each
            /// other's prefab files.
            /// </summary>
            readonly string _root = Path.Combine(Path.GetTempPath(), "gameobjectcache_" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// read when the field initializes, before the constructor sets the new root, so
            /// Dispose can put the earlier root back.
            /// </summary>
            readonly string _oldRoot = Engine.ResourcesRoot;

            protected Fixture()
            {
                // this ResourceCache prefab carries both the GameObjectCache and the ResourceCache
                // component.
                Write("ResourceCache", "{ \"name\": \"ResourceCache\", \"components\": [ { \"type\": \"Game.GameObjectCache\" }, { \"type\": \"Game.ResourceCache\" } ] }");
                Write("AudioSource", "{ \"name\": \"AudioSource\", \"components\": [ { \"type\": \"UnityEngine.AudioSource\" } ] }");
                // the marker children FromEffects and FromUnitVisuals show which folder a loaded
                // instance came from.
                Write("Effects/eft_pooltest", "{ \"name\": \"eft_pooltest\", \"children\": [ { \"name\": \"FromEffects\" } ] }");
                Write("UnitVisuals/P99", "{ \"name\": \"P99\", \"children\": [ { \"name\": \"FromUnitVisuals\" } ] }");
                // Reset runs first and the root is set after it; Create comes last so the cache
                // loads from this folder.
                Engine.Reset();
                Engine.ResourcesRoot = _root;
                ResourceCache.Create();
            }

            public void Dispose()
            {
                Engine.Reset();
                Engine.ResourcesRoot = _oldRoot;
                // recursive, so the Effects/ and UnitVisuals/ subfolders go too.
                Directory.Delete(_root, true);
            }

            void Write(string path, string json)
            {
                // "Effects/eft_pooltest" becomes <root>/Effects/eft_pooltest.json, and
                // CreateDirectory makes the Effects folder if it is not there.
                string file = Path.Combine(_root, path + ".json");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, json);
            }

            protected static GameObjectCache Pool
            {
                get { return ResourceCache.Pool; }
            }
        }

        public class OnAMiss : Fixture
        {
            [Fact]
            public void LoadsByThePathRule_AnInactiveChildNamedAfterTheKey()
            {
                // false hands the instance out inactive, so it stays free in the pool.
                GameObject effect = Pool.GetObject(Effect, false);
                GameObject unit = Pool.GetObject("P99|P99", false);

                Assert.Equal("eft_pooltest", effect.name);
                Assert.NotNull(effect.transform.Find("FromEffects"));
                Assert.Equal("P99", unit.name);
                Assert.NotNull(unit.transform.Find("FromUnitVisuals"));
                foreach (GameObject obj in new[] { effect, unit })
                {
                    // misses are parented under the pool object itself.
                    Assert.Same(Pool.transform, obj.transform.parent);
                    Assert.False(obj.activeSelf);
                    Assert.Contains(obj, Pool.Dic[obj.name]);
                }
            }

            [Fact]
            public void ASound_IsAnAudioSourceWithItsClip()
            {
                AudioSource source = Pool.GetObject("audio_pooltest|Common").GetComponent<AudioSource>();

                Assert.NotNull(source);
                Assert.NotNull(source.clip);
            }
        }

        public class HandingOut : Fixture
        {
            [Fact]
            public void AFreeInstance_IsHandedOutAgain_ATakenOne_MakesThePoolGrow()
            {
                GameObject first = Pool.GetObject(Effect, false);
                // the first instance is still inactive, so it counts as free and the same object
                // comes back instead of a new load.
                Assert.Same(first, Pool.GetObject(Effect, false));

                first.SetActive(true);
                // activating first marks it taken, so this call misses and the list grows to 2.
                GameObject second = Pool.GetObject(Effect, false);
                Assert.NotSame(first, second);
                Assert.Equal(2, Pool.Dic["eft_pooltest"].Count);

                first.SetActive(false);
                second.SetActive(true);
                // first is free again and second is taken, so first is reused and childCount stays
                // 2 with no third load.
                Assert.Same(first, Pool.GetObject(Effect, false));
                Assert.Equal(2, Pool.transform.childCount);
            }

            [Fact]
            public void Active_HandsItOutTaken()
            {
                // true activates the instance as it is handed out, so it is already taken and the
                // next call has to make another one.
                GameObject first = Pool.GetObject(Effect, true);

                Assert.True(first.activeSelf);
                Assert.NotSame(first, Pool.GetObject(Effect, true));
            }

            // BattleManager keeps its pre-made enemies inactive in the pool, renamed "*_NOPOOL"
            [Fact]
            public void ARenamedInstance_IsNeverHandedOut()
            {
                GameObject kept = Pool.GetObject(Effect, false);
                // after the rename the name no longer matches the key, so the pool skips this
                // instance even though it is inactive.
                kept.name += "_NOPOOL";

                Assert.NotSame(kept, Pool.GetObject(Effect, false));
            }
        }

        public class ThroughTheGame : Fixture
        {
            // GameManager.DebugResourceCache off: ResourceCache.Load preloads, the pool hands those out without loading
            [Fact]
            public void PreloadedInstances_AreHandedOut()
            {
                bool loaded = false;
                // asks for 2 instances of eft_pooltest and the callback sets loaded; the load
                // completes over frames, so RunUntil steps the engine for up to 2 seconds.
                ResourceCache.Instance.Load(new Dictionary<string, int> { { "eft_pooltest", 2 } }, () => loaded = true, false);
                Assert.True(Engine.RunUntil(() => loaded, 2f));
                List<GameObject> preloaded = Pool.Dic["eft_pooltest"];
                Assert.Equal(2, preloaded.Count);

                GameObject a = Pool.GetObject(Effect, true);
                GameObject b = Pool.GetObject(Effect, true);

                Assert.NotSame(a, b);
                Assert.Contains(a, preloaded);
                Assert.Contains(b, preloaded);
                // still 2 children, so both hand-outs came from the preload and nothing new was
                // loaded.
                Assert.Equal(2, Pool.transform.childCount);
            }

            // BattleManager's reborn: ResourceCache.Clear empties the pool, the next key loads anew
            [Fact]
            public void Clear_EmptiesThePool()
            {
                GameObject old = Pool.GetObject(Effect, false);

                ResourceCache.Instance.Clear();
                // one engine step lets the destruction take effect at frame end.
                Engine.Step(1f / 30f);

                // Unity's overloaded == reports a destroyed object as null even though the C#
                // reference remains, so Assert.Null would not catch this.
                Assert.True(old == null);
                Assert.Empty(Pool.Dic);
                GameObject fresh = Pool.GetObject(Effect, false);
                Assert.True(fresh != null);
                Assert.Single(Pool.Dic["eft_pooltest"]);
            }

            [Fact]
            public void SoundManager_PlaysAKeyOnAPooledSource()
            {
                SoundManager.Play("audio_pooltest|Common", 0.5f);

                // Assert.Single fails unless exactly one source was pooled, and it returns that
                // one.
                GameObject obj = Assert.Single(Pool.Dic["audio_pooltest"]);
                Assert.True(obj.activeSelf);
                Assert.Equal(0.5f, obj.GetComponent<AudioSource>().volume);
            }
        }
    }
}
