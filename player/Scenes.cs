// The scene builders: one a scene, under the name the scripts load; each creates only what the scripts look up or bind.
public static partial class Scenes
{
    public static void Register()
    {
        Boot();
        Map();
        Minigames();
        Aid();
        AidB();
        Trivia();
        Cutscenes();
        ShoppingCart();
        Rescue();
        Calendar();
        RecycleB();
    }
}
