using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Volume, pitch variation and clips for one sound effect; AudioManager picks one clip at random.
/// </summary>
[Serializable]
public class SFXType
{
    public SFX type;
    public float volume;
    public float pitchVariation;
    public List<AudioClip> clips;
}
