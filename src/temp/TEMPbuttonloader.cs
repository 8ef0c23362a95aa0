/*
 * On start, checks the Android external-storage write permission and loads the world map scene
 * only after it is granted, either already or through a request. showPermissionDialog and
 * allowPermissions call each other: each refusal increments triing and shows the dialog again, and
 * done runs only on a grant. loadScene shows the loading screen and starts loadAsync. loadAsync
 * drives the slider and starts loadingtextanim, which cycles the dotted text while the operation
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
public class TEMPbuttonloader:MonoBehaviour {
    public Slider slider;
    public GameObject loadingScreen;
    public Text loadingtext;
    public float loadingtextanimwaittime = 0.1f;
    public GameObject permissionsDialogPrefab;
    /// <summary>
    /// Number of refused permission requests so far.
    /// </summary>
    int triing = 0;
    public void Start() {
        showPermissionDialog(() => {
           loadScene("world_map_test");

        } );

    }
    public IEnumerator loadingtextanim(AsyncOperation op) {
        // isDone is checked only once per four-step cycle, so the text can keep cycling for up to
        // four waits after loading ends.
        while (!op.isDone) {
            loadingtext.text = "Loading";
            yield return new WaitForSeconds(loadingtextanimwaittime);
            loadingtext.text = "Loading.";
            yield return new WaitForSeconds(loadingtextanimwaittime);
            loadingtext.text = "Loading..";
            yield return new WaitForSeconds(loadingtextanimwaittime);
            loadingtext.text = "Loading...";
            yield return new WaitForSeconds(loadingtextanimwaittime);
        }
    }
    /// <summary>
    /// the main function you will use for loadign game scenes, it will load a game scene asynchronasley so that players can see the loading progress.
    /// </summary>
    /// <param name="sceneName"></param>
    public void loadScene(string sceneName) {
        if(!String.IsNullOrEmpty(sceneName)) {
            loadingScreen.SetActive(true);
            StartCoroutine(loadAsync(sceneName));
        }
    }
    IEnumerator loadAsync(string level_name) {
        AsyncOperation operation = SceneManager.LoadSceneAsync(level_name);
        StartCoroutine(loadingtextanim(operation));

        // Starts below zero so the first Max always takes the reported value.
        float progress = -1;

        while (!operation.isDone) {
            // Yielding a bool only waits one frame.
            yield return operation.isDone;

            // While loading, Unity reports progress only up to 0.9, so dividing by 0.9 fills the
            // slider: 0.45 shows as 0.5. Max keeps the slider from moving backward.
            progress = Mathf.Max(progress, (operation.progress / 0.9f));
            slider.value = progress;
        } Debug.Log("load done");

    }
     void showPermissionDialog(Action done) {
       if( !UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE) ) {
            GameObject diag = Instantiate(permissionsDialogPrefab);
            // Refusal counts 0 to 2 get the short message; from three refusals on, the dialog
            // explains the manual settings path.
            if ( triing < 3 ) {
                diag.GetComponent<PermissionsDialog>().init("World Rescue needs access to the file system to run properly.", () => {
                    allowPermissions(done);
                } );
            }else {
                diag.GetComponent<PermissionsDialog>().init("The game can not run without accepting the permissions.\nIf the system is not asking for it, you can manually set it under\nSettings / Application Manager / World Rescue / Permissions.", () => {
                    allowPermissions(done);
                } );
            }
        }else {
            done();
        }
    }

     void allowPermissions(Action done) {
        Debug.Log("allowPermissions");
        UniAndroidPermission.RequestPremission(AndroidPermission.WRITE_EXTERNAL_STORAGE,()=> {
            Debug.Log("allowPermissions yes");
            done();
        }, ()=> {
            Debug.Log("allowPermissions no");
            // The refusal is counted before the dialog is shown again, so the next dialog picks
            // its message from the new count.
            triing++;
            showPermissionDialog(done);
        } );
    }
}
