/*
 * Cutscene step that shows tutorialPrefab through GameEngine when enabled, then advances its
 * cutscene on every Update.
 */
using UnityEngine;

public class TutorialCutsceneComponent : CutsceneComponent
{
	private TutorialCutsceneComponent() : base(CutsceneComponent.Type.Tutorial)
	{
	}

	public GameObject tutorialPrefab;

	private void OnEnable()
	{
		GameEngine.instance.add_tutorial(tutorialPrefab, null);
	}

	public override void Update()
	{
		base.Update();
		this.cutscene.next();
	}

	public override void onFinished()
	{
	}
}
