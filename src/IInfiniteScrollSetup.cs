/*
 * Callbacks a scrolling list's owner implements: post-setup hook and per-item refresh.
 */
using UnityEngine;

public interface IInfiniteScrollSetup
{
	void OnPostSetupItems();
	void OnUpdateItem(int itemCount, GameObject obj);
}
