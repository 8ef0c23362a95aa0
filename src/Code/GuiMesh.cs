using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Use this to show a MeshRenderer in a Canvas. This doesn't render the mesh. The canvas renderer will handle that.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(CanvasRenderer))]
public class GuiMesh : MonoBehaviour {
	
	/// <summary>
	/// Runs every frame, in edit mode too, so mesh and material changes reach the CanvasRenderer.
	/// </summary>
	void LateUpdate() {
		var meshFilter = GetComponent<MeshFilter>();
		var meshRenderer = GetComponent<MeshRenderer>();
		
		var canvasRenderer = GetComponent<CanvasRenderer>();

		var mesh = meshFilter.sharedMesh;
		canvasRenderer.SetMesh (mesh);

		var sharedMaterials = meshRenderer.sharedMaterials;

		// The material count must cover every index before SetMaterial is called.
		if (canvasRenderer.materialCount != sharedMaterials.Length) {
			canvasRenderer.materialCount = sharedMaterials.Length;
		}

		for (var i = 0; i < sharedMaterials.Length; i++) {
			canvasRenderer.SetMaterial (sharedMaterials[i], i);
		}

		// We don't want the mesh to actually render.
		// We only use the mesh data to populate the canvas renderer.
		meshRenderer.enabled = false;
	}

	void OnDisable() {
		var canvasRenderer = GetComponent<CanvasRenderer>();
		// Clears the canvas mesh so a disabled object leaves nothing drawn.
		canvasRenderer.SetMesh (null);
	}
}
