/*
 * Passes the scene's avatar manager, render-to-texture component and both agent prefabs, together
 * with the injected asset manager, to AvatarRenderService.
 */
using UnityEngine;
using Zenject;

public class AvatarRenderManager : MonoBehaviour {
	[Inject] private AvatarRenderService agentRenderService;
	[Inject] private AvatarAssetManager avatarAssetManager;

	[SerializeField] private AvatarManager avatarManager;
	[SerializeField] private RenderToTexture renderToTexture;

	[SerializeField] private GameObject maleAgentPrefab;
	[SerializeField] private GameObject femaleAgentPrefab;

	/// <summary>
	/// Zenject runs [Inject] methods after filling injected fields, so both services are set when
	/// Init runs.
	/// </summary>
	[Inject]
	private void Init () {
		agentRenderService.SetupAgentCreation(avatarManager, avatarAssetManager, renderToTexture, maleAgentPrefab, femaleAgentPrefab);
	}
}
