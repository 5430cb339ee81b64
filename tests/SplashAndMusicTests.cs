/*
 * Exercises SplashScreen and AudioScript through EngineHost, which registers numbered scene
 * builders, loads scene 0 and advances frames. The splash test checks that scene 1 loads
 * additively over the splash, that the Player-tagged object receives CallStart, and that the
 * splash cleans up after itself. The music test walks through listed and unlisted levels. It
 * checks that one AudioSource survives, that duplicates are removed and that the music fades out
 * or recovers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Sets a flag when a CallStart message arrives; nothing in this file calls the method, so the flag
/// is the test's only evidence that the splash reached the player.
/// </summary>
public class CallStartReceiver : MonoBehaviour
{
    public bool called;
    void CallStart() { called = true; }
}

public class SplashAndMusicTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and clears
    /// scenes and state from the last one.
    /// </summary>
    public SplashAndMusicTests() { EngineHost.Reset(); }

    /// <summary>
    /// The MeshRenderer is needed because the asserts read its material texture and colour.
    /// </summary>
    static GameObject Quad(string name)
    {
        GameObject quad = new GameObject(name);
        quad.AddComponent<MeshRenderer>();
        return quad;
    }

    [Fact]
    public void TheSplashLoadsTheLevelFadesAndStartsThePlayerThenRemovesItself()
    {
        Camera camera = null;
        // Created outside the scene builders so the test still holds them after the splash
        // finishes.
        GameObject fade = Quad("Fade"), splashQuad = Quad("Splash");
        CallStartReceiver player = null;
        EngineHost.AddScene(0, () =>
        {
            camera = new GameObject("SplashCamera").AddComponent<Camera>();
            SplashScreen splash = camera.gameObject.AddComponent<SplashScreen>();
            splash.fadeToBlackObject = fade;
            splash.splashObject = splashQuad;
        });
        EngineHost.AddScene(1, () =>
        {
            GameObject go = new GameObject("Player");
            go.tag = "Player";
            player = go.AddComponent<CallStartReceiver>();
        });
        List<string> loaded = new List<string>();
        // Records "buildIndex mode" for each load, so the expected list shows the splash loading
        // level 1 additively on top of itself.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.buildIndex + " " + mode);

        EngineHost.LoadFirstScene();
        // 300 frames is taken as enough time for the whole splash and fade sequence to finish.
        EngineHost.RunFrames(300);

        Assert.Equal(new[] { "0 Single", "1 Additive" }, loaded);
        Assert.Equal("Navel_SplashScreen", splashQuad.GetComponent<MeshRenderer>().material.mainTexture.name);
        Assert.True(player.called);
        Assert.False(splashQuad.activeSelf);
        // Once done, the camera clears nothing and the fade quad is fully transparent, so the
        // level shows through.
        Assert.Equal(CameraClearFlags.Nothing, camera.clearFlags);
        Assert.Equal(0, fade.GetComponent<MeshRenderer>().material.color.a);
        Assert.Empty(Object.FindObjectsOfType<SplashScreen>());
        Assert.DoesNotContain(camera.gameObject, Object.FindObjectsOfType<GameObject>());
    }

    [Fact]
    public void MusicPlaysInListedLevelsCarriesOnBetweenThemAndFadesOutElsewhere()
    {
        AudioClip clip = new AudioClip();
        EngineHost.AddScene(0, () =>
        {
            AudioScript music = new GameObject("Music").AddComponent<AudioScript>();
            music.audioClip = clip;
            // Only levels 0, 1 and 2 keep the music; level 3 is unlisted.
            music.whereToPlay.AddRange(new[] { 0, 1, 2 });
        });
        EngineHost.AddScene(1, () => new GameObject("Level 1"));
        // Level 2 brings its own AudioScript; the asserts below expect the surviving music to
        // remove it.
        EngineHost.AddScene(2, () => new GameObject("Music").AddComponent<AudioScript>());
        EngineHost.AddScene(3, () => new GameObject("Level 3"));
        EngineHost.LoadFirstScene();
        EngineHost.RunFrame();
        AudioSource source = Assert.Single(Object.FindObjectsOfType<AudioSource>());
        Assert.True(source.isPlaying);
        Assert.Same(clip, source.clip);

        SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
        // Two frames let the asynchronous load complete.
        EngineHost.RunFrames(2);
        Assert.Same(source, Assert.Single(Object.FindObjectsOfType<AudioSource>()));

        SceneManager.LoadSceneAsync(2, LoadSceneMode.Single);
        EngineHost.RunFrames(2);
        Assert.Same(source, Assert.Single(Object.FindObjectsOfType<AudioSource>()));
        Assert.True(source.isPlaying);
        Assert.Single(Object.FindObjectsOfType<AudioScript>());

        SceneManager.LoadSceneAsync(3, LoadSceneMode.Single);
        EngineHost.RunFrames(10);
        // Ten frames into unlisted level 3, the volume is partway through its fade.
        Assert.InRange(source.volume, 0.01f, 0.99f);

        // A listed level loaded during the fade keeps the music.
        SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
        EngineHost.RunFrames(40);
        Assert.Same(source, Assert.Single(Object.FindObjectsOfType<AudioSource>()));
        Assert.True(source.isPlaying);
        // Returning to a listed level restores full volume.
        Assert.Equal(1, source.volume);

        SceneManager.LoadSceneAsync(3, LoadSceneMode.Single);
        EngineHost.RunFrames(40);
        // After a full fade in an unlisted level, playback stops and the source is destroyed.
        Assert.False(source.isPlaying);
        Assert.Empty(Object.FindObjectsOfType<AudioSource>());
    }
}
