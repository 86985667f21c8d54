using UnityEngine;

public enum CharacterCategory
{
	player,
	monster,
}

/// <summary>
/// A character placed in a test scene: its object and whether it stands on the player's side.
/// </summary>
[System.Serializable]
public class CharacterProperty
{
	public GameObject obj;
	public CharacterCategory category;
}
