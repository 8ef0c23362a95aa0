using UnityEngine;

public class CamUtil
{
    
     /// <summary>
     /// Keeps the horizontal view: 16:9 at 60° on a 4:3 screen gives tan 30° × 1.333 = 0.770, so
     /// about 75.2° vertical.
     /// </summary>
     public static void SetAspect2(Camera camera, float orig_aspect, float orig_fov)
    {   
        float tan = Mathf.Tan(0.5f * orig_fov * Mathf.Deg2Rad);
        
        float tan2 = tan * (orig_aspect / camera.aspect);
        
        float fov2 = Mathf.Atan(tan2) * 2 * Mathf.Rad2Deg;
        
        camera.fieldOfView = fov2;
    }

    /// <summary>
    /// Sets the aspect ratio of the main camera.
    /// Whatever is set in the Inspector will be ignored.
    /// </summary>
    public static void SetAspect()
    {
        // Set landscape mode = no change to cam size.
        // This is the original screen/window aspect ratio.
        float orignalAspect = 1.77777777778f;

        // Find value to set it
        float currentAspect = (float)Screen.width / (float)Screen.height;
        // Below 1 the screen is narrower than 16:9, so bars go above and below: 4:3 gives height
        // 0.75 and y 0.125.
        float scaleheight = currentAspect / orignalAspect;

        //Fix for ads
        Camera cam = Camera.main;
        // A camera named "Main Camera" is left unchanged.
        if (cam.name == "Main Camera")
        {
            return;
        }
        
        // --- WIDESCREEN (above)
        if (scaleheight < 1.0f)
        {
            Rect rect = cam.rect;

            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;

            cam.rect = rect;
        }
        // --- PORTRAIT (side bars)
        else
        {
            // Wider than 16:9: 2:1 gives 1.125, so width 0.889 and x 0.056.
            float scalewidth = 1.0f / scaleheight;

            Rect rect = cam.rect;

            rect.width = scalewidth;
            rect.height = 1.0f;
            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;

            cam.rect = rect;
        }
    }
}
