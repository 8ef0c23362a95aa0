/*
 * Every LateUpdate, shifts this object's x by twice the map width whenever it lies more than a map
 * width from the camera, so it stays on the camera's copy of a repeating map.
 */
using UnityEngine;

public class Location : MonoBehaviour {

    void updateMapRotation()
    {
        var pos = transform.position;

		float cameraX = Camera.main.transform.position.x;

		float newX = pos.x;
		float mapWidth = GameEngine.instance._mapWidth;
		// With mapWidth 50 and the camera at 0, x = 120 becomes 20.
		if (newX - cameraX > mapWidth)
			newX -= 2 * mapWidth;
		else if (cameraX - newX > mapWidth)
			newX += 2 * mapWidth;
		
        transform.position = new Vector3(newX, pos.y, pos.z);
    }

    void LateUpdate()
    {
        updateMapRotation();
    }
}
