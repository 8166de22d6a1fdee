/*
 * Sets up one boss-level entry: it shows the given name, enables the button only while the
 * player's boss level is available, and enters the boss level when the button is clicked.
 */
using System;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BossLevelItem : MonoBehaviour
{
	// Serialized
	[SerializeField]
	private GameObject LevelBoss;
	[SerializeField]
	private Button Button;
	[SerializeField]
	private Text BossName;

	// Cached
	private PlayerData player;
	private LevelRunner levelRunner;

	public void SetupBossLevelItem(
		LevelData ld,
		Texture tex,
		PlayerData p,
		LevelRunner lr, string name)
	{
		BossName.text = name;
		player = p;
		levelRunner = lr;

		player.Level.BossLevelAvailable
            .SubscribeToInteractable(Button)
            .AddTo(this);
            
        Button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                levelRunner.enterBossLevel();
            }).AddTo(this);

		// set up texture
		Image uiImage = LevelBoss.GetComponent<Image>();
		// The material is copied so that setting the texture changes only this item's image.
		Material mat = new Material(uiImage.material);
		mat.SetTexture("_MainTex", tex);
		uiImage.material = mat;
	}
}
