/// <summary>
/// Cutscene component of type MinigameWalker whose finish handler does nothing.
/// </summary>
public class MinigameWalkerCutsceneComponent : CutsceneComponent
{
    MinigameWalkerCutsceneComponent() : base(CutsceneComponent.Type.MinigameWalker) { }
    public override void onFinished() { }
}
