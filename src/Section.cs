/*
 * Numbers its buttons one-based across sections: with 3 buttons, section index 1 gets buttons 4 to
 * 6.
 */
using UnityEngine;

public class Section : MonoBehaviour
{
	public LevelButton[] Levels;

	public void Init(int index, LevelGenration genration)
	{
		for (int i = 0; i < Levels.Length; i++)
		{
			Levels[i].Init(index * Levels.Length + i + 1, genration);
		}
	}
}
