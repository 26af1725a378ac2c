/*
 * Plays one of a list of audio clips on this object's AudioSource at the shared master volume, and
 * stops playback on demand.
 */
using System.Linq;
using UnityEngine;

public class InfoSpeeches : MonoBehaviour
{
    public AudioClip[] allSpeeches;

    public void Play_InfoSpeech(int clipNo) { 
    
        // clipNo is one-based, so 1 plays allSpeeches[0]; any number past the array length returns
        // without playing.
        int temp = clipNo - 1;
        if(temp >= allSpeeches.Count()) { return; }
        
        var s = GetComponent<AudioSource>();
        s.clip = allSpeeches[temp];
        s.volume = Communication.InfoControl.MasterVolume;
        s.Play();
    }

    public void Stop_InfoSpeech() {

        var s = GetComponent<AudioSource>();
        if(s.isPlaying)
        s.Stop();
    }

}
