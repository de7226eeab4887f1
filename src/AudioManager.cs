using System;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;
    
    [Space(10)] 
    public Sound[] sounds;

    // Au réveil
    private void Awake()
    {
        // Whichever instance wakes last becomes Instance.
        Instance = this;
        foreach (Sound sound in sounds)
        {
            // On lui ajoute un AudioSource et charge le script Sounds
            sound.source = gameObject.AddComponent<AudioSource>();
            
            // Ajustement [pour chaque script Sounds] de l'AudioSource
            sound.source.playOnAwake = false; // sinon il fait du bruit au démarrage (sauf quand 'looping' est activé)
            
            // Settings are copied once at wake, so later edits to a Sound's volume, pitch or loop
            // do not reach its source.
            sound.source.clip = sound.clip;
            sound.source.volume = sound.volume;
            sound.source.pitch = sound.pitch;
            sound.source.loop = sound.loop;
        }
    }

    private void OnValidate()
    {
        Instance = this;
    }

    // Lecteur qui utilise le nom chargé par les autres scripts
    public void Play(string name)
    {
        // The name must match a Sound entry exactly; Array.Find returns null when none matches.
        Sound sound = Array.Find(sounds, sound => sound.name == name);
        sound.source.Play();
    }
}

[Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;

    [Range(0f, 1f)]
    public float volume = 1f;    
        
    [Range(0.1f, 3f)]
    public float pitch = 1f;

    public bool loop;

    [HideInInspector]
    public AudioSource source;
}
