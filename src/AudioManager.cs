/*
 * Plays sound effects through a fixed pool of sixteen one-shot AudioSources and eight looping
 * ones, all added to this GameObject in Start, so sound calls made before Start has run find no
 * channels. Awake publishes the component as the static Instance that other scripts call. Each SFX
 * value is looked up in the sfxTypes list to get its volume, pitch spread and a randomly chosen
 * clip. The hasSound flag blocks new playback but leaves sounds that are already playing
 * untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so if several AudioManagers exist, the one whose Awake runs last is used.
    /// </summary>
    public static AudioManager Instance;
    public List<SFXType> sfxTypes;
    public bool hasSound = true;

    private AudioSource[] sfxChannels = new AudioSource[16];
    private AudioSource[] loopChannels = new AudioSource[8];   
    /// <summary>
    /// Runs parallel to loopChannels: entry i holds the SFX last started on channel i and is not
    /// cleared when that loop stops.
    /// </summary>
    private SFX[] loopTypes = new SFX[8]; 
    
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        for (var i = 0; i < sfxChannels.Length; i++)
        {
            sfxChannels[i] = gameObject.AddComponent<AudioSource>();
        }

        for (var i = 0; i < loopChannels.Length; i++)
        {
            loopChannels[i] = gameObject.AddComponent<AudioSource>();
            loopChannels[i].loop = true;
        }
    }

    public void PlaySFX(SFX clip)
    {
        if (!hasSound)
        {
            return;
        }
        
        // Falls back to the first entry when no entry matches, so an empty sfxTypes list throws
        // here.
        SFXType type = sfxTypes[0];
        
        // Check the typing
        for (int i = 0; i < sfxTypes.Count; i++)
        {
            if (sfxTypes[i].type == clip)
            {
                type = sfxTypes[i];
                break;
            }
        }
        
        // Assign audio channel
        var leastAdvancedIndex = 0;
        // This 100-second bound means that if every busy channel is past 100 seconds, channel 0 is
        // the one reused.
        var time = 100f;

        for (var i = 0; i < sfxChannels.Length; i++)
        {
            if (!sfxChannels[i].isPlaying)
            {
                sfxChannels[i].clip = GetClip(clip);
                sfxChannels[i].volume = type.volume;
                // With pitchVariation 0.1, the pitch lands somewhere between 0.9 and 1.1.
                sfxChannels[i].pitch = 1 + UnityEngine.Random.Range(-type.pitchVariation, type.pitchVariation);
                sfxChannels[i].Play();
                return;
            }

            // Keeps the busy channel with the smallest playback time, which is replaced when all
            // sixteen are busy; for times 0.2, 1.5 and 0.05, the 0.05 channel is reused.
            if (sfxChannels[i].time < time)
            {
                leastAdvancedIndex = i;
                time = sfxChannels[i].time;
            }
        }

        sfxChannels[leastAdvancedIndex].clip = GetClip(clip);
        sfxChannels[leastAdvancedIndex].volume = type.volume;
        sfxChannels[leastAdvancedIndex].pitch = 1 + UnityEngine.Random.Range(-type.pitchVariation, type.pitchVariation);
        sfxChannels[leastAdvancedIndex].Play();
    }

    public void PlayLoop(SFX clip, float volume = 1)
    {
        if (!hasSound)
        {
            return;
        }
        
        // If all eight loop channels are busy, the request is dropped without any message.
        for (var i = 0; i < loopChannels.Length; i++)
        {
            if (!loopChannels[i].isPlaying)
            {
                loopTypes[i] = clip;
                loopChannels[i].clip = GetClip(clip);
                loopChannels[i].volume = volume;
                loopChannels[i].Play();
                return;
            }
        }
    }

    public void StopLoop(SFX clip)
    {
        for (var i = 0; i < loopChannels.Length; i++)
        {
            // Stops every channel playing this type, not just the first one found.
            if (loopTypes[i] == clip && loopChannels[i].isPlaying)
            {
                loopChannels[i].Stop();
            }
        }
    }

    public void StopAllLoops()
    {
        for (var i = 0; i < loopChannels.Length; i++)
        {
            loopChannels[i].Stop();
        }
    }

    private AudioClip GetClip(SFX type)
    {
        for (int i = 0; i < sfxTypes.Count; i++)
        {
            if (sfxTypes[i].type == type)
            {
                // The integer overload of Random.Range excludes its upper bound, so any index from
                // 0 to Count-1 can be picked; an empty clips list throws.
                return sfxTypes[i].clips[UnityEngine.Random.Range(0, sfxTypes[i].clips.Count)];
            }
        }

        return null;
    }
}
