/*
 * Spawns heroes at a start slot and registers with RescueGame while enabled. Each frame that the
 * game timer is running and characters remain, it creates a hero if the start slot is free and the
 * grabbed hero is not held over it.
 */
using UnityEngine;

public class RescueHeroSpawner : MonoBehaviour {
    public RescueSlot start_slot;

    void OnEnable()
    {
        RescueGame.instance.SpawnerList.Add(this);
    }

    void OnDisable()
    {
        RescueGame.instance.SpawnerList.Remove(this);

    }


    RescueHero createNewHero()
    {
        RescueGame game = RescueGame.instance;
        RescueHero new_hero = Instantiate(game.heroPrefab);
        new_hero.transform.SetParent(transform, true);
        new_hero.transform.localPosition = Vector3.zero;
        game.AddHero(new_hero);
        if (start_slot != null)
        {
            // Occupying the slot at once stops Update from spawning again the next frame.
            new_hero.occupyslot(start_slot);
        }
        return new_hero;
    }

    void Update()
    {
        RescueGame game = RescueGame.instance;
        if (game.GameTimer >= 0 && game.is_character_left() && start_slot != null && start_slot.Occupier == null)
        {
            if (!game.GrabbedHero || !start_slot._collider || !start_slot._collider.isInside(game.GrabbedHero.transform.position, game.characterRadius))
            {
                createNewHero();
            }
        }
    }


}
