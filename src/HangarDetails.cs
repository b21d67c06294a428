/*
 * Shows the owned parts of the active tab (0–3), optionally narrowed to one sub-category. Tab 4
 * shows the builds panel instead, and neither is shown while the laboratory is active. The tab and
 * sub-category setters store the choice in activeTab and activeCategs, switch the panels, and call
 * Refresh. Refresh filters Hangar.currentDetails into sortedList and starts the InstantiateItems
 * coroutine. That coroutine reuses items keyed by detail key, orders them by sibling index, and
 * pads the grid with filler slots kept in empties. OnAwake sets self, which the static Clear and
 * Refresh rely on.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class HangarDetails : MonoBehaviour, IAwakeable
{
	public static HangarDetails self;
	/// <summary>
	/// Minimum number of grid cells; shorter lists are padded up to this count with empty items.
	/// </summary>
	public int fillCount = 8;
	[HideInInspector] public int activeTab;
	public CarBuilds buildPanel;
	
	public Localization title;
	public HangarItem itemPrefab;
	public Transform grid;
	public ScrollRect scrollRect;
	
	private IEnumerator coroutine;
	private Dictionary<string, HangarItem> items = new Dictionary<string, HangarItem>();
	private List<HangarItem> empties = new List<HangarItem>();
	private List<DetailInfo> sortedList = new List<DetailInfo>();
	/// <summary>
	/// Sub-category chosen per tab; -1 means no filter, so every sub-category of that tab is
	/// listed.
	/// </summary>
	private Dictionary<int, int> activeCategs = new Dictionary<int, int>();
	
	void IAwakeable.OnAwake()
	{
		self = this;
	}
	void IAwakeable.OnStart()
	{
	}

	void OnEnable()
	{
		Refresh(true);
	}
	
	public void SetActiveIfAvailable()
	{
		// Tabs 0–3 use this list; tab 4 is builds and uses buildPanel instead.
		gameObject.SetActive(!Laboratory.IsActive() && activeTab < 4);
		buildPanel.gameObject.SetActive(!Laboratory.IsActive() && activeTab == 4);//builds
	}
	
	public void UnSetSubCategory(int i)
	{
		// Clears the filter only when the given sub-category is the active one, so unchecking a
		// different one leaves the filter unchanged.
		if (activeCategs.ContainsKey(activeTab) && activeCategs[activeTab] == i)
		{
			activeCategs[activeTab] = -1;
			SetActiveIfAvailable();
			if (activeTab < 4)
			{
				Refresh(true);
			}
		}
	}
	
	public void SetSubCategory(int i)
	{
		activeCategs[activeTab] = i;
		SetActiveIfAvailable();
		if (activeTab < 4)
		{
			Refresh(true);
		}
	}
	
	public void SetActiveTab(int i)
	{
		// Tabs outside 0–3 keep whatever title was set before.
		switch (i)
		{
			case 0:
				title.SetPhrase("avi_bodies");
				break;
			case 1:
				title.SetPhrase("avi_weapon");
				break;
			case 2:
				title.SetPhrase("avi_mecs");
				break;
			case 3:
				title.SetPhrase("avi_chars");
				break;
		}
		activeTab = i;
		SetActiveIfAvailable();
		if (activeTab < 4)
		{
			Refresh(true);
		}
	}

	public static void Clear()
	{
		// The running coroutine is stopped first so it cannot add items after the dictionary is
		// emptied; filler items in empties are kept for reuse.
		if (self.coroutine != null)
		{
			Core.CoroutineStop(self.coroutine);
		}
		foreach (KeyValuePair<string, HangarItem> item in self.items)
		{
			Destroy(item.Value.gameObject);
		}
		self.items.Clear();
	}
	
	/// <summary>
	/// Without a tab change, existing items still listed are kept and only refreshed and reordered;
	/// a tab change rebuilds them from scratch.
	/// </summary>
	public static void Refresh(bool tabChanged = false)
	{
		// self is null until OnAwake, so earlier calls are ignored.
		if (!self)
		{
			return;
		}

		if (Hangar.currentDetails.Count <= 0)
		{
			return;
		}
		
		// A tab seen for the first time starts with no sub-category filter.
		if (!self.activeCategs.ContainsKey(self.activeTab))
		{
			self.activeCategs[self.activeTab] = -1;
		}
		
		if (tabChanged)
		{
			Clear();
		}
		else if (self.coroutine != null)
		{
			Core.CoroutineStop(self.coroutine);
		}
		
		self.sortedList.Clear();
		foreach (KeyValuePair<string, DetailInfo> item in Hangar.currentDetails)
		{
			if (item.Value.IsOpened && item.Value.categoryIndex == self.activeTab)
			{
				// A part is listed only if it is opened, belongs to the tab, matches the
				// sub-category (or the filter is -1), and has a count above zero.
				if (item.Value.subCategoryIndex == self.activeCategs[self.activeTab] || self.activeCategs[self.activeTab] == -1)
				{
					if (item.Value.count > 0)
					{
						self.sortedList.Add(item.Value);
					}
				}
			}
		}
		// Ascending by rating, so the lowest-rated part comes first in the grid.
		self.sortedList.Sort(SortMethod);
		self.coroutine = self.InstantiateItems();
		Core.Coroutine(self.coroutine);
		self.scrollRect.verticalNormalizedPosition = 1;
	}
	
	private static int SortMethod(DetailInfo d1, DetailInfo d2)
	{
		return d1.rating.CompareTo(d2.rating);
	}
	
	/// <summary>
	/// Drops the items no longer listed, creates or refreshes one item every 0.02 s to spread the
	/// work across frames, then pads with empty slots.
	/// </summary>
	IEnumerator InstantiateItems()
	{
		// Loops over a copy of the keys, because entries are removed during the loop.
		foreach (string key in new List<string>(items.Keys))
		{
			if (!sortedList.Exists(d => d.key == key))
			{
				Destroy(items[key].gameObject);
				items.Remove(key);
			}
		}
		int siblingIndex = 0;
		foreach (DetailInfo info in sortedList)
		{
			if (!items.ContainsKey(info.key))
			{
				HangarItem item = CWUtils.Instantiate<HangarItem>(itemPrefab, grid, true, true, true);
				item.Init(info.key);
				items.Add(info.key, item);
			}
			else
			{
				items[info.key].Refresh();
			}

			// Reused items are moved too, so the grid order follows sortedList.
			items[info.key].transform.SetSiblingIndex(siblingIndex);
			siblingIndex += 1;
			yield return new WaitForSeconds(0.02f);
		}
		int activeEmpties = 0;
		// Example: fillCount 8 and 5 items shows 3 fillers, reusing existing ones and creating the
		// rest. With 8 or more items, an odd count gets one filler so the total cell count is
		// even.
		if (fillCount > items.Count)
		{
			activeEmpties = fillCount - items.Count;
			for (int i = 0; i < activeEmpties; i++)
			{
				if (empties.Count > i)
				{
					empties[i].gameObject.SetActive(true);
				}
				else
				{
					HangarItem item = CWUtils.Instantiate<HangarItem>(self.itemPrefab, grid, true, true, true);
					item.Init();
					empties.Add(item);
				}
			}
		}
		else if (items.Count % 2 != 0)
		{
			activeEmpties = 1;
			if (empties.Count > 0)
			{
				empties[0].gameObject.SetActive(true);
			}
			else
			{
				HangarItem item = CWUtils.Instantiate<HangarItem>(itemPrefab, grid, true, true, true);
				item.Init();
				empties.Add(item);
			}
		}
		
		// Fillers beyond the number needed this time are hidden, not destroyed.
		for (int i = activeEmpties; i < empties.Count; i++)
		{
			empties[i].gameObject.SetActive(false);
		}
	}
}
