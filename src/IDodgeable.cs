/*
 * Told once when a vehicle or obstacle falls behind the player untouched, with its road point.
 */
using UnityEngine;

public interface IDodgeable
{
	void OnDodge(IDodgeable other, Vector3 position);
}
