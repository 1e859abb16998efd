/*
 * Serializable pair of a prefab and a count; the constructor sets both without checks.
 */
using UnityEngine;

[System.Serializable]
public class StartupPool
{
	public int size;
	public GameObject prefab;

	public StartupPool(GameObject _prefab, int _size)
	{
		this.prefab = _prefab;
		this.size = _size;
	}
}
