// The example plays the engine's part, as the game's scenes would: it builds the scenes in code, loads
// the first one and runs frames at the frame rate's real pace, printing what happens.
// 0: splash (camera, fade and splash quads, localisation, menu music for level 1),
// 1: the level (labels, high score, the Player that plays the rest), 2: a level without music.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>The object tagged Player: told by the splash screen that the game is playable.</summary>
public class Player : MonoBehaviour
{
    /// <summary>
    /// Set by scene 1's builder before the Player is created, so CallStart can use it without a
    /// lookup.
    /// </summary>
    public static LocalizeThis scoreLabel;

    void CallStart()
    {
        Console.WriteLine("Player: CallStart");
        foreach (TextMesh tm in FindObjectsOfType<TextMesh>())
            Console.WriteLine("label " + tm.name + ": \"" + tm.text.Replace("\n", "\\n") + "\", font size " + tm.fontSize);
        Highscore highscore = FindObjectsOfType<Highscore>()[0];
        int best = highscore.GetLocalCurrentScore(1);
        // Always strictly above the stored best, as SaveScore needs to keep it: with nothing
        // saved, best is -1 and the score 250; a best of 250 gives 500.
        int score = Math.Max(best, 0) + 250;
        Console.WriteLine("local best score of level 1: " + best + "; score " + score + " saved: " + highscore.SaveScore(score, 1));
        scoreLabel.ScriptLocalisation(2, score);
        Console.WriteLine("label Score: \"" + scoreLabel.GetComponent<TextMesh>().text + "\"");
        StartCoroutine(LoadNextLevel());
    }

    System.Collections.IEnumerator LoadNextLevel()
    {
        // Counts simulated seconds, which advance only per RunFrame: three seconds are about 180
        // frames at 60 per second.
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - start < 3) yield return null;
        // The load runs on the next frame, and Single mode then removes every object whose root
        // was not kept on load.
        SceneManager.LoadSceneAsync(2, LoadSceneMode.Single);
    }
}

public static class Program
{
    /// <summary>
    /// Parented to the camera, so a Single load that removes the camera removes the quads with it.
    /// </summary>
    static GameObject Quad(string name, GameObject parent)
    {
        GameObject quad = new GameObject(name);
        quad.transform.parent = parent.transform;
        quad.AddComponent<MeshRenderer>();
        return quad;
    }

    /// <summary>
    /// The TextMesh and BoxCollider used below are not added here, so LocalizeThis must bring them;
    /// the collider size is the box the text has to fit.
    /// </summary>
    static LocalizeThis Label(string name, uint id, float width, float height)
    {
        LocalizeThis label = new GameObject(name).AddComponent<LocalizeThis>();
        label.locadata.id = id;
        label.GetComponent<TextMesh>().fontSize = 100;
        label.GetComponent<BoxCollider>().size = new Vector3(width, height, 1);
        return label;
    }

    public static void Main()
    {
        Highscore.Init(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "scores.example.crt")));
        // Assigned when LoadFirstScene runs scene 0's builder, before the loop reads it; the
        // reference keeps working after the quad is removed.
        GameObject splashQuad = null;
        EngineHost.AddScene(0, () =>
        {
            GameObject camera = new GameObject("SplashCamera");
            camera.AddComponent<Camera>();
            SplashScreen splash = camera.AddComponent<SplashScreen>();
            splash.fadeToBlackObject = Quad("FadeToBlack", camera);
            splash.splashObject = splashQuad = Quad("Splash", camera);
            GameObject loca = new GameObject("LocaObject");
            loca.tag = "LocaObject";
            loca.AddComponent<Localisation>().csvFile = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localisation.csv")));
            AudioScript music = new GameObject("Music").AddComponent<AudioScript>();
            music.audioClip = new AudioClip { name = "MenuTheme" };
            music.whereToPlay.Add(1);
        });
        EngineHost.AddScene(1, () =>
        {
            new GameObject("Settings").AddComponent<ExampleClass>();
            Label("Title", 1, 10, 2);
            Label("Hint", 3, 10, 10);
            Player.scoreLabel = Label("Score", 2, 10, 2);
            new GameObject("Highscore").AddComponent<Highscore>();
            GameObject player = new GameObject("Player");
            player.tag = "Player";
            player.AddComponent<Player>();
        });
        EngineHost.AddScene(2, () => new GameObject("Level 2"));
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene " + scene.buildIndex + " loaded (" + mode + ")");

        EngineHost.LoadFirstScene();
        string music = "", texture = "";
        // Ends after 1200 frames, or sooner once music has been seen and is gone and no active
        // SplashScreen remains.
        for (int frame = 0; frame < 1200 && (music != "gone" || Object.FindObjectsOfType<SplashScreen>().Length > 0); frame++)
        {
            EngineHost.RunFrame();
            Texture splashTexture = splashQuad.GetComponent<MeshRenderer>().material.mainTexture;
            if (splashTexture != null && texture != splashTexture.name)
                Console.WriteLine("splash texture: " + (texture = splashTexture.name));
            AudioSource source = Object.FindObjectsOfType<AudioSource>().FirstOrDefault();
            // Empty until an audio source first shows up; gone once a seen source has vanished;
            // fading while its volume is below 1.
            string state = source == null ? (music == "" ? "" : "gone") : source.isPlaying ? (source.volume < 1 ? "fading" : "playing " + source.clip.name) : "stopped";
            if (state != music) Console.WriteLine("music: " + (music = state));
            // Sleeps one simulated frame to keep a real pace: at 60 frames per second,
            // (int)(1000/60) gives 16 ms.
            Thread.Sleep((int)(Time.deltaTime * 1000));
        }
        Console.WriteLine(Object.FindObjectsOfType<SplashScreen>().Length == 0 ? "splash screen removed" : "splash screen still there");
    }
}
