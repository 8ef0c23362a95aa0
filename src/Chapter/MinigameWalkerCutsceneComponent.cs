public class MinigameWalkerCutsceneComponent : CutsceneComponent
{
    MinigameWalkerCutsceneComponent() : base(CutsceneComponent.Type.MinigameWalker) { }
}
