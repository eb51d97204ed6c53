using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace PP.Tests
{
    // The game's summon effect (Resources/Effects/eft_summon) played as GameTool.ReleaseEffectAt plays it: loaded,
    // instantiated, placed, Reset(), then stepped frame by frame. Its sparks are born on a circle of radius 0.6 around
    // the effect and rise at 2 units/s for 0.8 s; their quads are what the effect's PPMesh hands to the renderer.
    [Collection("PP")]
    public class EffectTests
    {
        /// <summary>
        /// 16 frames a second, so 8 frames is 0.5 s.
        /// </summary>
        const float Dt = 1f / 16f;
        static readonly Vector3 Place = new Vector3(10f, 2f, -5f);

        static PhantomParticle Release(PPLayer.ESimulationSpace space)
        {
            // Each release starts from a reset engine, so no particles or draws carry over from an
            // earlier test.
            Engine.Reset();
            new GameObject("Main Camera").AddComponent<Camera>();
            var prefab = Resources.Load<GameObject>("Effects/eft_summon");
            var fx = Object.Instantiate(prefab).GetComponent<PhantomParticle>();
            // The space is changed on the instance, not on the loaded prefab, so later loads start
            // from the prefab's own setting.
            fx.GetComponentInChildren<PPLayer>().SimulationSpace = space;
            fx.transform.position = Place;
            fx.Reset();
            return fx;
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Engine.Step(Dt);
        }

        // each live particle's quad as drawn: the 4 vertices of its segment in the mesh the effect draws
        static Dictionary<PPNode, Vector3[]> Quads(PhantomParticle fx)
        {
            // Single throws if the effect draws through more than one mesh.
            PPMesh mesh = fx.MeshDic.Values.Single();
            Vector3[] verts = mesh.MyMesh.vertices;
            // Each node's quad is the 4 vertices starting at its segment's VertStart.
            return fx.Emitters[0].ActiveNodes.ToDictionary(n => n, n => verts.Skip(n.Renderer.VertSegment.VertStart).Take(4).ToArray());
        }

        static Vector3 Center(Vector3[] quad)
        {
            return (quad[0] + quad[1] + quad[2] + quad[3]) / 4f;
        }

        static float MaxAlpha(PhantomParticle fx)
        {
            Color[] colors = fx.MeshDic.Values.Single().MyMesh.colors;
            return fx.Emitters[0].ActiveNodes.Max(n => colors[n.Renderer.VertSegment.VertStart].a);
        }

        [Theory]
        [InlineData(PPLayer.ESimulationSpace.World)]
        [InlineData(PPLayer.ESimulationSpace.Local)]
        public void Sparks_RiseAroundTheEffect_AndFadeOutOnStopSmoothly(PPLayer.ESimulationSpace space)
        {
            var fx = Release(space);
            Frames(8);

            var quads = Quads(fx);
            Assert.Equal(15, quads.Count);//30 a second for 0.5 s
            foreach (var q in quads)
            {
                Vector3 c = Center(q.Value) - Place;
                // The distance from the effect's axis in the horizontal plane is 0.6, within
                // 0.001.
                Assert.InRange(new Vector2(c.x, c.z).magnitude, 0.599f, 0.601f);
                // The height lies between one frame's rise (2 × 1/16 = 0.125) and half a second's
                // rise (1.0).
                Assert.InRange(c.y, 2f * Dt - 0.001f, 2f * 0.5f + 0.001f);
                // The diagonal of a 0.4 × 0.4 quad is about 0.566. The lower bound of 0.2 leaves
                // room for the shrink.
                Assert.InRange((q.Value[0] - q.Value[2]).magnitude, 0.2f, 0.57f);//0.4 x 0.4, shrinking by half a second
            }

            Frames(1);
            var next = Quads(fx);
            // Only nodes alive in both frames are compared. Each must have moved by exactly
            // Velocity × Dt, within 1e-4.
            foreach (var q in quads.Where(q => next.ContainsKey(q.Key)))
                Assert.True((Center(next[q.Key]) - Center(q.Value) - q.Key.Velocity * Dt).magnitude < 1e-4f);
            // 2 units/s straight up, equal in both spaces.
            Assert.Equal(new Vector3(0f, 2f, 0f), quads.Keys.First().Velocity);

            float alpha = MaxAlpha(fx);
            // The fade lasts 0.5 s, which is 8 frames. After 4 of them, the brightest alpha is
            // below 60% of its start.
            fx.StopSmoothly(0.5f);
            Frames(4);
            Assert.True(MaxAlpha(fx) < alpha * 0.6f);
            // After 9 frames (0.5625 s) the fade is over. No nodes remain and the effect has
            // turned itself off.
            Frames(5);
            Assert.Empty(fx.Emitters[0].ActiveNodes);
            Assert.False(fx.gameObject.activeSelf);
        }

        // moving the effect after birth: local particles go with it, world particles stay where they were born
        [Theory]
        [InlineData(PPLayer.ESimulationSpace.World, 0f)]
        [InlineData(PPLayer.ESimulationSpace.Local, 3f)]
        public void MovingTheEffect_CarriesOnlyLocalParticles(PPLayer.ESimulationSpace space, float carried)
        {
            var fx = Release(space);
            Frames(4);
            var before = Quads(fx);
            // The effect moves 3 units along z after 4 frames.
            fx.transform.position = Place + new Vector3(0f, 0f, 3f);
            Frames(1);
            var after = Quads(fx);
            foreach (var q in before.Where(q => after.ContainsKey(q.Key)))
                Assert.Equal(carried, (Center(after[q.Key]) - Center(q.Value) - q.Key.Velocity * Dt).z, 3);
        }

        // the summon emits for its 1 s duration, then its last sparks live out and it puts itself away
        [Fact]
        public void EndsByItself()
        {
            var fx = Release(PPLayer.ESimulationSpace.World);
            // 26 frames is 1.625 s and 28 frames is 1.75 s. The effect must turn itself off
            // between them.
            Frames(26);
            Assert.True(fx.gameObject.activeSelf);
            Frames(2);
            Assert.False(fx.gameObject.activeSelf);
        }
    }
}

namespace PP.Tests
{
    // Skill64's storm (Resources/Effects/eft_lightning_storm_combined) as the skill starts it: its bolts fall from 30 units
    // up at 40 a second onto the ground plane through the storm, and the particle library's own collision code calls
    // LightningStormController.OnCollide, joined to the layer's collision event in the prefab data, where each one lands.
    [Collection("PP")]
    public class StormCollisionTests
    {
        [Fact]
        public void FallingBolts_CallTheStormsOnCollide_WhereTheyLand()
        {
            Engine.Reset();
            new GameObject("Main Camera").AddComponent<Camera>();
            var storm = Object.Instantiate(Resources.Load<GameObject>("Effects/eft_lightning_storm_combined")).GetComponent<Game.LightningStormController>();
            storm.transform.position = new Vector3(10f, 0f, -5f);
            storm.Activate(new Game.SkillData { PrefId = "Skill64" });
            // 0.9 s in steps of 1/30 s, and no bolt has landed yet.
            Engine.Run(0.9f, 1f / 30f);
            Assert.Empty(storm._points);

            // By 1.2 s at least one landing has been recorded.
            Engine.Run(0.3f, 1f / 30f);
            Assert.NotEmpty(storm._points);
            foreach (var p in storm._points)
            {
                // Landings lie near the ground (y from -1.4 to 0.5), within 18 units of the
                // storm's x of 10 (-8 to 28) and its z of -5 (-23 to 13).
                Assert.InRange(p.Point.y, -1.4f, 0.5f);
                Assert.InRange(p.Point.x, -8f, 28f);
                Assert.InRange(p.Point.z, -23f, 13f);
            }
        }
    }
}
