/*
 * Scene component bundling a level's settings with its preview object and brick renderer.
 */
using UnityEngine;

public class LevelInfoData : MonoBehaviour
{
	public LevelInfo levelInfo;

	public BrickTextureInfo brickTextureInfo;

	public LevelColorInfo levelColorInfo;

	public Transform previewObject;

	public MeshRenderer brick;
}
