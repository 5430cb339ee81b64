using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour {

    public static bool splashPlayed = false;

    #region variables

    /// <summary>
    /// The object from where it will fade to black at the beginning. Must have a material which supports transparency.
    /// </summary>
    public GameObject fadeToBlackObject;

    /// <summary>
    /// The object from were the splash screen will be shown. A object which faces towards the camera. E.g. (child) quad of camera
    /// </summary>
    public GameObject splashObject;

    /// <summary>
    /// while async-loading the first visited scene the attached GameObject of this script adds this string to its name. (important for correct deletition)
    /// </summary>
    public const string nameAdd4WhatWillBeDestroyed = "toDelete";

    /// <summary>
    /// The scene number which will be loaded after the splash screen. Make sure it is first in build settings.
    /// </summary>
    public int sceneNrToLoad = 1;

    /// <summary>
    /// The resource name of the Texture2D from your overhand added Resource folder (case sensitive with folders and type (without ending))
    /// </summary>
    public string resourceTexture2DToLoad = "Splash/Navel_SplashScreen";

    /// <summary>
    /// If there should be sent a message to any ghost and player to start the game.
    /// </summary>
    public bool sendMessageTo = true;

    /// <summary>
    /// The function name called in other scripts when the splash screen is loaded and the game is playable.
    /// </summary>
    public string sendMessageFunctionName = "CallStart";
    /// <summary>
    /// The tag of the other script which will recieve the above named function the splashscreen sends. Make sure that only one game Object has this tag!
    /// </summary>
    public string sendMessageTagReciever = "Player";
    #endregion
    #region UnityMethods

    private void Awake() {
        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        Application.targetFrameRate = 30;
        splashPlayed = true;
    }

    // Use this for initialization
    private void Start() {
        StartCoroutine(LoadScene());
    }
    #endregion
    #region Methods

    private IEnumerator LoadScene() {
        Material splashMat = splashObject.GetComponent<MeshRenderer>().material;
        splashMat.mainTexture = Resources.Load(resourceTexture2DToLoad, typeof(Texture)) as Texture2D;

        // Fades the overlay from opaque to clear after a one second delay, taking one second, so
        // the splash image appears out of black.
        yield return StartCoroutine(FadeBlack(1, 0, 1, 1));
        float startingTime = Time.realtimeSinceStartup;
        float duration = 0;

        // Loading priority stays Normal during the first fade and is raised to High only while the
        // level loads.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        name = name + nameAdd4WhatWillBeDestroyed;
        // Additive loading keeps this object, its camera and the overlay alive until the final
        // Destroy.
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneNrToLoad, LoadSceneMode.Additive);

        // The loop ends only when loading is done and at least one real second has passed, so a
        // fast load still shows the splash for one second.
        while (!async.isDone || duration < 1f) {
            duration = Time.realtimeSinceStartup - startingTime;
            yield return null;
        }
        // Waits one second, then fades to opaque in 0.25 s (speed 4), hiding the swap from splash
        // to level.
        yield return StartCoroutine(FadeBlack(0, 1, 1, 4));
        splashObject.SetActive(false);
        // With Nothing, this camera no longer clears the frame, so it does not wipe what other
        // cameras draw.
        GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;

        // No delay and speed 2 give a 0.5 s fade back into the level.
        yield return StartCoroutine(FadeBlack(1, 0, 0, 2));

        if (sendMessageTo) {
            // DontRequireReceiver avoids an error when the tagged object has no such method.
            GameObject.FindGameObjectWithTag(sendMessageTagReciever).SendMessage(sendMessageFunctionName, SendMessageOptions.DontRequireReceiver);
        }


        Destroy(gameObject);
    }

    /// <summary>
    /// Uses real time, so timeScale has no effect. The fade lasts delay + 1/speed seconds.
    /// </summary>
    private IEnumerator FadeBlack(float fromA, float toA, float delay = 1, float speed = 1) {
        Material mat = fadeToBlackObject.GetComponent<Renderer>().material;
        Color c = mat.color;
        c.a = fromA;
        mat.color = c;
        float t = 0;
        float startingTime = Time.realtimeSinceStartup;
        while (t < delay) {
            t = Time.realtimeSinceStartup - startingTime;
            yield return null;
        }

        startingTime = Time.realtimeSinceStartup;
        t = 0;
        while (t < 1) {
            c.a = Mathf.Lerp(fromA, toA, t);
            mat.color = c;
            t = (Time.realtimeSinceStartup - startingTime) * speed;
            yield return null;
        }
        // The loop's last step runs with t below 1, so the exact target alpha is set here.
        c.a = toA;
        mat.color = c;
    }


    #endregion
}
