/*
 * Interfaces for waits that can be forced, or skipped on a next-press.
 */
using UnityEngine;

public interface IForceWait
{
	bool IsForceWait();
}

public interface ISkippableWait
{
	bool IsSkippableWait();
	bool OnPressNext();
}
