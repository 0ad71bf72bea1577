using UnityEngine;

/// <summary>
/// A template in which you can define a few basic particle FX parameters,
/// and this can be used to instantiate very lightweight and streamlined versions
/// of events, similarly to how you instantiate prefabs.
/// 
/// Currently used:
/// 
///  - simple custom FX mini-animations (gradient, amount)
///  - any event using "BasicParticlesMulti" fx (mainly for AOT disasters), 
///     which change all the ps at once (gradient, material, amount)
///  - any event using "BasicParticlesSingle" fx (mainly for terenewals and snow giving), 
///    which change the root ps (gradient, material, amount) 
/// 
/// </summary>
public class FXBasicParticlesParams : EventLogicParams
{
    public Gradient gradient;
    public Material material;
    public int amount;
}
