/*
 * A Target that also holds a character, a local offset, a faction number and a distance helper
 * from the inherited position.
 */
using UnityEngine;

[System.Serializable]
public class CharacterTarget : Target
{
	public Character character;
	public Vector3 localPos;
	public int factionID;

	public CharacterTarget()
	{}

	public CharacterTarget(Vector3 position, string name, int persistentID)
	{
	}

	float DistanceToTarget(Vector3 pos)
	{
		return Vector3.Distance(position, pos);
	}
}
