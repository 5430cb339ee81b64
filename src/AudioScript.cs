using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioScript : MonoBehaviour {

    #region Variables
    public AudioClip audioClip;
    private AudioSource source;
    bool inited;
    /// <summary>
    /// the buildinexIndexNumber to play. e.g. 1 for level 1. Not in build options equals to not playing.
    /// </summary>
    public List<int> whereToPlay = new List<int>(); // public for later use to be changable
    public float fadeOutSpeed = 2f;
    #endregion
    #region UnityMethods
    // adds and kills audiosources when entering and leaving levels
    private void Start() {
        // This object persists across loads. If a later copy finds one that has already started,
        // only its component is destroyed, so one active AudioScript remains.
        DontDestroyOnLoad(gameObject);
        AudioScript[] allMusicPlays = FindObjectsOfType<AudioScript>();
        if (allMusicPlays.Length > 1) {
            foreach (var item in allMusicPlays) {
                if (!item.WasFirst()) {
                    if (item == this) {
                        Destroy(this);
                        return;
                    } else {
                        Destroy(item);
                    }
                }
            }
        }
        inited = true;
        SceneManager.sceneLoaded += OnSceneLoaded;
        // The current scene was loaded before Start subscribed, so it is handled here.
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }

    public bool WasFirst() {
        return inited;
    }

    #endregion
    #region mostly Coroutines
    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        // A scene outside the build settings has buildIndex -1, so it fades the music unless -1 is
        // listed.
        if (!whereToPlay.Contains(scene.buildIndex)) {
            StartCoroutine(FadeOut());
            return;
        }
        // An existing source keeps playing between listed levels without restarting, and a
        // fade-out still running is cancelled.
        if (source != null) {
            StopAllCoroutines();
            source.volume = 1;
            return; //already playing
        }
        GameObject go = new GameObject("MenuMusik");
        DontDestroyOnLoad(go);
        source = go.AddComponent<AudioSource>();
        source.clip = audioClip;
        source.Play();
    }

    private IEnumerator FadeOut() {
        if (source == null) {
            yield break;
        }
        float t = 0;
        while (t < 1) {
            // Scaled deltaTime, so the fade lasts 1/fadeOutSpeed seconds (0.5 s at 2) and stops
            // while timeScale is 0.
            t += Time.deltaTime * fadeOutSpeed;
            source.volume = 1 - t;
            yield return null;
            // Another fade-out may have removed the source already.
            if (source == null) {
                yield break;
            }
        }
        source.Stop();
        Destroy(source.gameObject);
        // Clearing the field lets the next listed level create a fresh source.
        source = null;
    }
    #endregion


}
