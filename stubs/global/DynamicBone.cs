// Stand-in for DynamicBone (absent here): a cloth/spring chain's settings and blend weight (no simulation here).
using System.Collections.Generic;
using UnityEngine;

public partial class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public float m_UpdateRate = 60f;
    public float m_Damping = 0.1f;
    public float m_Elasticity = 0.1f;
    public float m_Stiffness = 0.1f;
    public float m_Inert;
    public float m_Radius;
    public float m_EndLength;
    public List<DynamicBoneColliderBase> m_Colliders = new List<DynamicBoneColliderBase>();

    private float weight = 1f;
    public int StandInResets { get; private set; }

    public void SetWeight(float w) => weight = w;
    public float GetWeight() => weight;

    // The chain's particles restart from the bones' current pose.
    public void ResetParticlesPosition() => StandInResets++;
}
