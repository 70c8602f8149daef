/*
 * Delegate types for callbacks that take an animation name, one also taking its
 * MV_AnimationManager.
 */
using UnityEngine;

public delegate void AnimationPlayCallback(string animationName);
public delegate void StaticAnimationPlayCallback(MV_AnimationManager animations, string animationName);
