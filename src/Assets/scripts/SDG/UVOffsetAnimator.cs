using UnityEngine;

/// <summary>
/// This is a simple script that creates an offset on a material's
/// UVs so that the texture slides along the mesh to create an 'animation'.
/// </summary>

public class UVOffsetAnimator : MonoBehaviour
{
	[SerializeField]
	private Vector2 m_AnimDirection;

	private Material m_Material;


	void Awake()
	{
		// .material gives this renderer its own copy, so other renderers sharing the asset are not
		// shifted.
		m_Material = GetComponent<MeshRenderer>().material;
	}

	void Update()
	{
		// The offset is in texture widths per second. A direction of (0.5, 0) slides half a
		// texture each second.
		m_Material.mainTextureOffset += m_AnimDirection * Time.deltaTime;
	}
}
