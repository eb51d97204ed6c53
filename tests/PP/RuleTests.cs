using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace PP.Tests
{
    // The engine stand-in is one global loop: these tests run alone, one at a time.
    [CollectionDefinition("PP", DisableParallelization = true)]
    public class PPCollection
    {
    }

    // The rules the particle library rests on, each on a one-layer effect built in code (sprite renderer, world space,
    // 16 frames a second; by default 16 particles a second living 1 s).
    public class RuleTests
    {
        const float Dt = 1f / 16f;

        static PPLayer NewLayer(System.Action<PPLayer> setup)
        {
            Engine.Reset();
            new GameObject("Main Camera").AddComponent<Camera>();
            var fx = new GameObject("fx").AddComponent<PhantomParticle>();
            fx.EventDatas = new EventData[0];
            var layer = new GameObject("layer").AddComponent<PPLayer>();
            layer.transform.SetParent(fx.transform, false);
            layer.Mat = new Material();
            layer.EmitterData.MaxParticles = 64;
            layer.EmitterData.Rate.ConstValue = 16f;
            layer.EmitterData.ParticleLife.ConstValue = 1f;
            setup(layer);
            fx.Reset();
            return layer;
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Engine.Step(Dt);
        }

        static int Live(PPLayer layer)
        {
            return layer.Emitter.ActiveNodes.Count;
        }

        // straight from 0 at t=0 to 1 at t=1
        static AnimationCurve Ramp()
        {
            return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        }

        [Collection("PP")]
        public class Emission
        {
            [Fact]
            public void Rate_EmitsRatePerSecond_UpToMaxParticles()
            {
                var layer = NewLayer(l => l.EmitterData.MaxParticles = 6);
                Frames(4);
                Assert.Equal(4, Live(layer));
                Frames(4);
                Assert.Equal(6, Live(layer));
            }

            [Fact]
            public void Burst_EmitsItsCountOnce_AndBurstEmittersAtTheirTimes()
            {
                var layer = NewLayer(l =>
                {
                    l.EmitterData.EmitType = PPEmitterData.EEmitType.Burst;
                    l.EmitterData.BurstCount = 5;
                    l.EmitterData.BurstEmitters.Add(new PPEmitterData.BurstEmitter { Time = 0.5f, BurstCount = 3 });
                });
                Frames(1);
                Assert.Equal(5, Live(layer));
                Frames(6);
                Assert.Equal(5, Live(layer));
                Frames(1);
                Assert.Equal(8, Live(layer));
            }

            [Fact]
            public void Distance_EmitsRateParticlesEachTimeTheEmitterHasMovedFurtherThanDistance()
            {
                var layer = NewLayer(l =>
                {
                    l.EmitterData.EmitType = PPEmitterData.EEmitType.Distance;
                    l.EmitterData.Distance = 1f;
                    l.EmitterData.Rate.ConstValue = 2f;
                });
                Frames(3);
                Assert.Equal(0, Live(layer));
                layer.Manager.transform.position = new Vector3(0.8f, 0f, 0f);
                Frames(1);
                Assert.Equal(0, Live(layer));
                layer.Manager.transform.position = new Vector3(1.2f, 0f, 0f);
                Frames(1);
                Assert.Equal(2, Live(layer));
            }

            // the curve gives the number of live particles: dead ones are replaced, a rising curve adds more
            [Fact]
            public void Curve_KeepsTheLiveCountOnTheEmitCurve()
            {
                var layer = NewLayer(l =>
                {
                    l.EmitterData.EmitType = PPEmitterData.EEmitType.Curve;
                    l.EmitterData.EmitCurve = new PPCurve(1f, PPCurve.ELimitType.E01, 5f, false);
                    l.EmitterData.ParticleLife.ConstValue = 0.25f;
                });
                Frames(3);
                Assert.Equal(5, Live(layer));
                Frames(2);
                Assert.Equal(5, Live(layer));

                layer = NewLayer(l =>
                {
                    l.EmitterData.EmitType = PPEmitterData.EEmitType.Curve;
                    l.EmitterData.EmitCurve = new PPCurve(1f, PPCurve.ELimitType.E01, 10f, false) { Curve = Ramp() };
                });
                Frames(8);
                Assert.Equal(5, Live(layer));
            }

            [Fact]
            public void Script_CallsTheEmitFunctionEveryFrame()
            {
                var calls = new List<float>();
                var layer = NewLayer(l =>
                {
                    l.EmitterData.EmitType = PPEmitterData.EEmitType.Script;
                    l.EmitterData.EmitFunction = new PPEmitEvent();
                    l.EmitterData.EmitFunction.AddListener((dt, emitter) =>
                    {
                        calls.Add(dt);
                        PPNode node = null;
                        emitter.EmitAtPos(Vector3.one, ref node);
                    });
                });
                Frames(3);
                Assert.Equal(new[] { Dt, Dt, Dt }, calls);
                Assert.Equal(3, Live(layer));
            }
        }

        [Collection("PP")]
        public class DFloats
        {
            [Fact]
            public void Constant_IsConstValue_RandomLiesBetweenTheTwoConstants()
            {
                var d = new DFloat(3f, 1f, PPCurve.ELimitType.E01);
                Assert.Equal(3f, d.GetValue(0.7f));
                d.Type = DFloat.ETypes.RandomBetweenTwoConstants;
                d.ConstValue2 = 5f;
                var values = Enumerable.Range(0, 50).Select(i => d.GetValue(0f)).ToList();
                Assert.All(values, v => Assert.InRange(v, 3f, 5f));
                Assert.True(values.Distinct().Count() > 10);
            }

            // a curve spans curveTime seconds (below 0: the node's life), clamped or looped, kept in its limit, times the value
            [Theory]
            [InlineData(2f, false, 1f, 5f)]
            [InlineData(2f, false, 3f, 10f)]
            [InlineData(2f, true, 3f, 5f)]
            [InlineData(2f, false, -1f, 0f)]
            [InlineData(-1f, false, 0.25f, 2.5f)]
            public void Curve_IsEvaluatedOverItsTimeSpan(float curveTime, bool loop, float t, float expected)
            {
                var c = new PPCurve(curveTime, PPCurve.ELimitType.E01, 10f, loop) { Curve = Ramp() };
                Assert.Equal(expected, c.Evaluate(t), 3);
            }

            [Theory]
            [InlineData(PPCurve.ELimitType.E01, 0f, 10f)]
            [InlineData(PPCurve.ELimitType.EN11, -10f, 10f)]
            public void Curve_IsKeptInItsLimit(PPCurve.ELimitType limit, float low, float high)
            {
                var c = new PPCurve(1f, limit, 10f, false) { Curve = new AnimationCurve(new Keyframe(0f, -2f), new Keyframe(1f, 2f)) };
                Assert.Equal(low, c.Evaluate(0f));
                Assert.Equal(high, c.Evaluate(1f));
            }

            [Fact]
            public void Curve_OverANodesLife_FollowsItsAge_AndIsSafeBeforeItLives()
            {
                var d = new DFloat(10f, -1f, PPCurve.ELimitType.EN11) { Type = DFloat.ETypes.Curve };
                d.Curve.Curve = new AnimationCurve(new Keyframe(0f, -1f, 2f, 2f), new Keyframe(1f, 1f, 2f, 2f));
                Assert.Equal(-10f, d.GetValue(new PPNode()));

                var layer = NewLayer(l => l.EmitterData.ParticleLife.ConstValue = 2f);
                Frames(12);
                PPNode oldest = layer.Emitter.ActiveNodes.First();
                Assert.Equal(-2.5f, d.GetValue(oldest), 3);//age 0.75 of 2 s
            }
        }

        [Collection("PP")]
        public class Modifiers
        {
            [Fact]
            public void Color_MultipliesTheStartColorByTheGradientOverLife()
            {
                var layer = NewLayer(l =>
                {
                    var start = new NodeInitializerData { Type = NodeInitializerData.EType.Color };
                    start.StartColor.ConstValue = new Color(1f, 0.5f, 0f, 1f);
                    var fade = new NodeModifierData { Type = NodeModifierData.EType.Color };
                    fade.ColorAdd.Type = DColor.ETypes.Gradient;
                    fade.ColorAdd.Gradient.alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) };
                    l.Initializers = new[] { start };
                    l.Modifiers = new[] { fade };
                });
                Frames(8);
                PPNode oldest = layer.Emitter.ActiveNodes.First();
                Color drawn = oldest.ParticleMesh.MyMesh.colors[oldest.Renderer.VertSegment.VertStart];
                Assert.Equal(new Color(1f, 0.5f, 0f, 0.5f), oldest.Color);
                Assert.Equal(oldest.Color, drawn);
            }

            // constant: added per second; curve: the start scale times the curve over life
            [Theory]
            [InlineData(DFloat.ETypes.Constant, 2f)]
            [InlineData(DFloat.ETypes.Curve, 1.5f)]
            public void Scale_GrowsTheNode(DFloat.ETypes type, float expected)
            {
                var layer = NewLayer(l =>
                {
                    var grow = new NodeModifierData { Type = NodeModifierData.EType.Scale };
                    grow.ScaleXAdd = new DFloat(2f, -1f, PPCurve.ELimitType.EN11) { Type = type };
                    grow.ScaleXAdd.Curve = new PPCurve(-1f, PPCurve.ELimitType.EN11, 3f, false) { Curve = Ramp() };
                    l.Modifiers = new[] { grow };
                });
                Frames(8);
                PPNode oldest = layer.Emitter.ActiveNodes.First();
                Assert.Equal(expected, oldest.ScaleX, 3);
                Assert.Equal(expected, oldest.ScaleY, 3);
            }

            [Fact]
            public void Gravity_AcceleratesTheNodes()
            {
                var layer = NewLayer(l =>
                {
                    var fall = new NodeModifierData { Type = NodeModifierData.EType.Gravity };
                    fall.GravityMagnitude.ConstValue = 4f;
                    l.Modifiers = new[] { fall };
                });
                Frames(8);
                PPNode oldest = layer.Emitter.ActiveNodes.First();
                Assert.Equal(new Vector3(0f, -2f, 0f), oldest.Velocity);
                Assert.Equal(-4f * Dt * Dt * (1 + 2 + 3 + 4 + 5 + 6 + 7 + 8), oldest.Position.y, 4);
            }

            // bit i of a collision's DisableModifierMask switches off the modifier type numbered i
            [Fact]
            public void DisableModifierByMask_FollowsTheModifierTypeOrder()
            {
                for (int i = 0; i <= (int)NodeModifierData.EType.AdvanceShader; i++)
                {
                    var node = new PPNode();
                    PPTools.DisableModifierByMask(1 << i, node);
                    for (int j = 0; j <= (int)NodeModifierData.EType.AdvanceShader; j++)
                        Assert.Equal(i == j, node.IsModifierDisabled((NodeModifierData.EType)j));
                }
            }
        }

        [Collection("PP")]
        public class Renderers
        {
            // the check: every renderer draws around the effect, placed away from the origin, in either space
            [Theory]
            [InlineData(PPRendererData.EType.Sprite)]
            [InlineData(PPRendererData.EType.RibbonTrail)]
            [InlineData(PPRendererData.EType.ShrinkTrail)]
            [InlineData(PPRendererData.EType.Rope)]
            [InlineData(PPRendererData.EType.Cone)]
            public void DrawAroundTheEffect(PPRendererData.EType type)
            {
                var far = new Vector3(10f, 0f, 5f);
                foreach (var space in new[] { PPLayer.ESimulationSpace.World, PPLayer.ESimulationSpace.Local })
                {
                    var layer = NewLayer(l =>
                    {
                        l.Manager.transform.position = far;
                        l.SimulationSpace = space;
                        l.RendererData.Type = type;
                        l.RendererData.RibbonTrailLen.ConstValue = 1f;
                        l.RendererData.RopeLength.ConstValue = 1f;
                        var right = new NodeInitializerData { Type = NodeInitializerData.EType.Direction, DType = NodeInitializerData.EDirectionType.Planar };
                        right.PlanarDir = new DVector3(Vector3.right, 1f);
                        l.Initializers = new[] { right };
                    });
                    Frames(8);
                    PPMesh.VertexSegment seg = layer.Emitter.ActiveNodes.First().Renderer.VertSegment;
                    var drawn = seg.Pool.MyMesh.vertices.Skip(seg.VertStart).Take(seg.VertCount).Where(v => v != Vector3.zero).ToList();
                    Assert.NotEmpty(drawn);
                    Assert.All(drawn, v => Assert.InRange((v - far).magnitude, 0f, 4f));
                }
            }

            // a trail's width on a curve over the node's life: each element keeps the width of its time, the newest the widest
            [Fact]
            public void RibbonTrail_ElementsTakeTheWidthCurveAtTheirTime()
            {
                var layer = NewLayer(l =>
                {
                    l.Manager.transform.position = new Vector3(0f, 0f, 5f);
                    l.EmitterData.EmitType = PPEmitterData.EEmitType.Burst;
                    l.EmitterData.BurstCount = 1;
                    l.RendererData.Type = PPRendererData.EType.RibbonTrail;
                    l.RendererData.RibbonTrailLen.ConstValue = 1f;
                    l.RendererData.RibbonTrailElementWidth.Type = DFloat.ETypes.Curve;
                    l.RendererData.RibbonTrailElementWidth.Curve.Curve = Ramp();
                    var right = new NodeInitializerData { Type = NodeInitializerData.EType.Direction, DType = NodeInitializerData.EDirectionType.Planar };
                    right.PlanarDir = new DVector3(Vector3.right, 1f);
                    l.Initializers = new[] { right };
                });
                Frames(12);
                PPMesh.VertexSegment seg = layer.Emitter.ActiveNodes.Single().Renderer.VertSegment;
                Vector3[] v = seg.Pool.MyMesh.vertices;
                var widths = Enumerable.Range(0, seg.VertCount / 2).Select(i => (v[seg.VertStart + 2 * i + 1] - v[seg.VertStart + 2 * i]).magnitude).ToList();
                Assert.InRange(widths.Max(), 0.6f, 0.76f);//the element of the last frames, at 0.75 s of its 1 s
                Assert.Contains(widths, w => w > 0.1f && w < 0.5f);
            }
        }

        [Collection("PP")]
        public class Meshes
        {
            // no layer: the shader's own queue
            [Fact]
            public void AMeshWithoutLayer_DrawsItsMaterialAtTheShadersQueue()
            {
                Engine.Reset();
                var mesh = new PPMesh(new Material(), 0, new GameObject("fx").AddComponent<PhantomParticle>());
                mesh.Initialize();
                mesh.Update();
                Assert.Equal(2000, Graphics.DrawCalls.Single().material.renderQueue);
            }

            // drawn by mesh objects (as on a device), each layer's mesh keeps its own depth over the material the layers share
            [Fact]
            public void MeshObjects_DrawEachLayerAtItsDepth()
            {
                PPCONST.ForceUseMeshObject = true;
                try
                {
                    NewLayer(l =>
                    {
                        l.Manager.MergeSameMesh = false;
                        l.Depth = 1;
                        var second = new GameObject("layer2").AddComponent<PPLayer>();
                        second.transform.SetParent(l.Manager.transform, false);
                        second.Mat = l.Mat;
                        second.Depth = 2;
                    });
                    Assert.Equal(new[] { 2001, 2002 }, Object.FindObjectsOfType<MeshRenderer>().Select(r => r.sharedMaterial.renderQueue).OrderBy(q => q));
                }
                finally
                {
                    PPCONST.ForceUseMeshObject = false;
                }
            }
        }

        [Collection("PP")]
        public class Stops
        {
            static PPLayer Running()
            {
                var layer = NewLayer(l => l.EmitterData.ParticleLife.ConstValue = 10f);
                Frames(8);
                return layer;
            }

            [Fact]
            public void Stop_KillsAllAtOnce()
            {
                var layer = Running();
                layer.Manager.Stop();
                Assert.Equal(0, Live(layer));
                Frames(1);
                Assert.False(layer.Manager.gameObject.activeSelf);
            }

            [Fact]
            public void StopSmoothly_FadesToClearOverItsTime_ThenKills()
            {
                var layer = Running();
                layer.Manager.StopSmoothly(0.5f);
                var alphas = new List<float>();
                for (int i = 0; i < 7; i++)
                {
                    Frames(1);
                    alphas.Add(layer.Emitter.ActiveNodes.Max(n => n.Color.a));
                }
                Assert.Equal(alphas.OrderByDescending(a => a), alphas);
                Assert.True(alphas.Last() < 0.01f);
                Assert.Equal(8, Live(layer));
                Frames(1);
                Assert.Equal(0, Live(layer));
                Assert.False(layer.Manager.gameObject.activeSelf);
            }

            [Fact]
            public void StopCustom_CallsTheEventUntilItsTimeIsOver()
            {
                var layer = Running();
                var ts = new List<float>();
                layer.Manager.StopCustom((t, node) => ts.Add(t), 0.25f);
                Frames(4);
                Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f }, ts.Distinct());
                Assert.Equal(0, Live(layer));
            }

            [Fact]
            public void StopEmit_LetsTheLiveParticlesLiveOut()
            {
                var layer = NewLayer(l => { });
                Frames(8);
                layer.Manager.StopEmit();
                Frames(4);
                Assert.Equal(8, Live(layer));
                Frames(5);
                Assert.Equal(6, Live(layer));//the first two reached their 1 s
            }

            [Theory]
            [InlineData(PPCollisionData.EOnCollision.Nothing, 4)]
            [InlineData(PPCollisionData.EOnCollision.StopImmediately, 0)]
            public void Collision_WithThePlaneBelow_CallsTheEvent_AndMayStopTheParticle(PPCollisionData.EOnCollision onCollision, int live)
            {
                int hits = 0;
                var layer = NewLayer(l =>
                {
                    var down = new NodeInitializerData { Type = NodeInitializerData.EType.Direction, DType = NodeInitializerData.EDirectionType.Planar };
                    down.PlanarDir = new DVector3(Vector3.down, 1f);
                    l.Initializers = new[] { down };
                    l.CollisionData.UseCollision = true;
                    l.CollisionData.CollisionType = PPCollisionData.ECollisionType.Plane;
                    l.CollisionData.ParticleRadius = 0f;
                    l.CollisionData.OnCollision = onCollision;
                    l.CollisionData.CollisionEvent.AddListener(p => hits++);
                });
                Frames(4);
                Assert.Equal(4, hits);
                Assert.Equal(live, Live(layer));
            }
        }
    }
}
