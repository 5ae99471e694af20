/*
 * Full-screen image effect: Awake builds a material from the underwater shader, OnRenderImage
 * blits each frame through it, and OnDestroy destroys that material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeepUnderwater : MonoBehaviour
{
	private Material material;

    public Shader underwater;

    public Texture causticTex;

    void Awake()
	{
        material = new Material(underwater);
	}

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }

    void OnDestroy()
    {
        DestroyImmediate(material);
    }


}
