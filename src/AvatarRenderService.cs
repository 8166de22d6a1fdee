/*
 * Renders avatars to textures through a first-in, first-out job queue, one job per frame. Callers
 * enqueue an avatar, pose name and callback, and an every-frame subscription tied to the injected
 * root drains the queue. Each job spawns a temporary agent under the root, poses its Spine
 * skeleton, renders it through the configured RenderToTexture, then releases the agent.
 * SetupAgentCreation must supply the asset manager and renderer before the first job is handled.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

public class AvatarRenderService
{
    [Inject(Id = "Root")]
    private GameObject root;
    private AvatarManager avatarManager;
    private RenderToTexture renderToTexture;
    private GameObject maleAgentPrefab;
    private GameObject femaleAgentPrefab;
    private AvatarAssetManager avatarAssetManager;
    /// <summary>
    /// Pending jobs in arrival order: avatar, pose animation name (empty for none) and the callback
    /// that receives the texture.
    /// </summary>
    private List<Tuple<Avatar, string, Action<Texture>>> jobs = new List<Tuple<Avatar, string, Action<Texture>>>();
    private int sortingOrder;
	
	[Inject]
	private void Init() {
		// Runs at most one job per frame, only while the queue is non-empty; the subscription ends
		// with the root object.
		Observable.EveryUpdate().Where(_ => jobs.Count > 0).Subscribe(_ => HandleNextJob()).AddTo(this.root);
	}

    private void HandleNextJob()
    {
        var nextJob = jobs[0];
        var avatar = nextJob.Item1;
        var pose = nextJob.Item2;
        var consumer = nextJob.Item3;
        var texture = GetTextureForAvatar(avatar, pose);
        consumer(texture);
        // The job is dequeued only after its callback returns, so the queue stays non-empty while
        // the render is in progress.
        jobs.RemoveAt(0);
    }

    public void SetupAgentCreation(AvatarManager avm, AvatarAssetManager aam, RenderToTexture rtt, GameObject m,
        GameObject f)
    {
        this.avatarManager = avm;
        this.avatarAssetManager = aam;
        this.renderToTexture = rtt;
        this.maleAgentPrefab = m;
        this.femaleAgentPrefab = f;
    }

    public void GetTextureForNPCAgentAsync(string agentId, string poseAnimation, Action<Texture> textureConsumer)
    {
        // Looks up the agent id in the asset manager's NPC table and converts that entry to an
        // avatar before queuing it like any other avatar.
        var avatar = NpcParser.NpcToAvatar(this.avatarAssetManager.Npcs[agentId]);
        this.GetTextureForAvatarAsync(avatar, poseAnimation, textureConsumer);
    }

    public void GetTextureForAvatarAsync(Avatar avatar, string poseAnimation, Action<Texture> textureConsumer)
    {
        this.jobs.Add(Tuple.Create(avatar, poseAnimation, textureConsumer));
    }

    private Texture GetTextureForAvatar(Avatar avatar, string poseAnimation)
    {

        var agent = this.avatarAssetManager.GetNpcAvatar(avatar, false, "ui", nextSortingOrder(), this.root.transform);
        agent.transform.localPosition = new Vector3(0,-8.5f,0);
		var skeleAnimation = agent.gameObject.GetComponent<Spine.Unity.SkeletonAnimation>();
		if(!string.IsNullOrEmpty(poseAnimation))
		{
			// A zero mix duration makes the pose show at once instead of blending in from a
			// previous animation.
			var entry = skeleAnimation.state.SetAnimation(0,poseAnimation,false);
            entry.MixDuration = 0;			
		} 
		else
		{
			skeleAnimation.state.SetEmptyAnimation(0, 0);
		}
		// Applies the pose to the skeleton and mesh within this frame, so the camera render below
		// captures it.
		skeleAnimation.Update(0);
		skeleAnimation.LateUpdate();
        var texture = this.renderToTexture.RenderFromCamera(agent.gameObject);
        agent.transform.localPosition = new Vector3(0, 0, 0);
        this.avatarAssetManager.ReleaseAvatar(agent);
        return texture;
    }

    private int nextSortingOrder()
    {
        // Cycles 1, 2, … 999, then 0: (999 + 1) % 1000 = 0.
        this.sortingOrder = (this.sortingOrder + 1)%1000;
        return this.sortingOrder;
    }
}
