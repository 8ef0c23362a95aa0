/*
 * Shows a camera's view inside a UI panel. Awake sizes a RenderTexture from the panel's rect and
 * swaps the panel's Image for a RawImage that displays it. Each frame, Update starts a coroutine
 * that renders the camera into that texture once the frame has ended. Assigning RenderCamera
 * rebuilds the texture, and OnDestroy releases it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CameraViewPanel : MonoBehaviour {
    RenderTexture renderTexture = null;
    [SerializeField]
    Camera renderCamera = null;
    [SerializeField]
    Material imageMaterial = null;
    
    public Camera RenderCamera {
        get { return renderCamera; }
        set { renderCamera = value;
            // Re-running Awake rebuilds the texture and RawImage for the new camera, destroying
            // the previous texture.
            this.Awake(); }
    }
    
    void Awake ()
    {
        if (renderCamera == null)
            return;

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

        // The texture is four times the rect per axis, so a 200×100 panel gets an 800×400 texture.
        int width = 4 * (int)rectTransform.rect.width;
        int height = 4 * (int)rectTransform.rect.height;
        if (renderTexture)
            Destroy(renderTexture);
        renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
        renderTexture.Create();

        Image oldImage = gameObject.GetComponent<Image>();
        // Unity allows only one Graphic per GameObject, so the Image has to go before a RawImage
        // can be added.
        DestroyImmediate(oldImage);

        RawImage rawImage = gameObject.GetComponent<RawImage>();
        if (rawImage == null)
        {
            rawImage = gameObject.AddComponent<RawImage>();
        }
        rawImage.texture = renderTexture;

        if (imageMaterial)
        {
            rawImage.material = imageMaterial;
        }
    }

    void OnDestroy ()
    {
        if (renderTexture)
            Destroy(renderTexture);
    }

    void Update ()
    {
        if (renderCamera)
        {
            StartCoroutine( capture() );
        }
    }

    public IEnumerator capture()
    {
        // The camera renders into the texture only for this call, then targetTexture is cleared so
        // the camera goes back to drawing to the screen.
        yield return new WaitForEndOfFrame();
        renderCamera.targetTexture = renderTexture;
        renderCamera.Render();
        renderCamera.targetTexture = null;
    }
}
