/*
 * Inspector data for one character variant: gender, race, age, display name, an optional face
 * texture, and lists of candidate indices into CharacterGenerator's asset lists, from which one
 * entry is picked at random each time a character is generated.
 */
using UnityEngine;
using System.Collections.Generic;

public class Character_Type : MonoBehaviour
{
	public string displayname = "Szopott Gomboc";
	public character_gender gender;
	public character_race race;
	public character_age age = character_age.adult;

	public List<int> hair_model_index = new List<int> { 0 };
	public List<int> head_model_index = new List<int> { 0 };
	
	public List<int> hair_color_index = new List<int> { 0 };
	public List<int> costume_texture_index = new List<int> { 0 };
	public List<int> costume_color_index = new List<int> { 0 };

    public Texture2D face_texture ;

	// -1 is standard character.
	public int custom_character_index = -1;
}
