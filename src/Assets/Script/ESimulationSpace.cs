// The renderers name PPLayer's simulation space unqualified.
global using ESimulationSpace = PP.PPLayer.ESimulationSpace;
