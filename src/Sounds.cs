/*
 * Plays each effect once by its clip name and loops the music clip; Play throws if no clip has
 * that name.
 */
using System.Linq;
using UnityEngine;

public class Sounds : MonoBehaviour
{
    public AudioClip[] clips;
    public AudioClip music;

    public void Play(string clipName)
    {
        GetComponent<AudioSource>().PlayOneShot(clips.First(c => c.name == clipName));
    }

    public void StartMusic()
    {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = music;
        source.loop = true;
        source.Play();
    }
}
