/*
 * A paged list of lab items for one tab and sub-category, in one of three modes set by type.
 * Refresh filters Hangar.currentDetails for that mode, sorts it, clamps the page, and starts
 * InstantiateItems, which builds only the current page's slice. The IPagination members give the
 * Pagination control 1-based page numbers, while page is stored 0-based. OnFlagChanged reloads the
 * flag icon in the listed items and in the info panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LabPanel : MonoBehaviour, IPagination
{
	public enum Type
	{
		/// <summary>
		/// Lab is an alias with the same value as Available.
		/// </summary>
		Available, Shop, Research, Lab = Available,
	}
	
	[HideInInspector] public int activeTab;
	public Type type;
	public LabItem itemPrefab;
	public Transform grid;
	public Pagination pagination;
	public int itemsPerPage;
	public ShopInfoPanel infoPanel;
	
	private IEnumerator coroutine;
	private int page;
	private Dictionary<string, LabItem> items = new Dictionary<string, LabItem>();
	private List<DetailInfo> sortedList = new List<DetailInfo>();
	private Dictionary<int, int> activeCategs = new Dictionary<int, int>();
	
	public int CurrentPage()
	{
		return page + 1;
	}

	public int PagesCount()
	{
		// Example: 13 items at 6 per page gives ceil(2.17) = 3 pages, and an empty list gives 0.
		return Mathf.CeilToInt((float)sortedList.Count / (float)itemsPerPage);
	}

	public void SetPage(int page)
	{
		// Converts the control's 1-based page to the stored 0-based index.
		this.page = page - 1;
		Refresh(true);
	}
	
	void OnEnable()
	{
		Refresh(true);
	}
	
	public void UnSetSubCategory(int i)
	{
		if (activeCategs.ContainsKey(activeTab) && activeCategs[activeTab] == i)
		{
			activeCategs[activeTab] = -1;
			Refresh(true);
		}
	}
	
	public void SetSubCategory(int i)
	{
		activeCategs[activeTab] = i;
		Refresh(true);
	}
	
	public void SetActiveTab(int i)
	{
		activeTab = i;
		Refresh(true);
	}
	
	public void Clear()
	{
		if (coroutine != null)
		{
			Core.CoroutineStop(coroutine);
		}
		items.Clear();
		grid.RemoveChildren();
	}
	
	public void OnFlagChanged()
	{
		foreach(KeyValuePair<string, LabItem> item in items)
		{
			if (item.Value.info.IsFlag)
			{
				item.Value.SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
			}
		}
		
		if (infoPanel.info && infoPanel.info.IsFlag)
		{
			infoPanel.SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
		}
	}
	
	public void Refresh(bool tabChanged = false)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		if (Hangar.currentDetails.Count <= 0)
		{
			return;
		}
		
		if (!activeCategs.ContainsKey(activeTab))
		{
			activeCategs[activeTab] = -1;
		}
		
		// Every refresh empties the grid, so the page is rebuilt from scratch.
		Clear();

		sortedList.Clear();
		foreach (KeyValuePair<string, DetailInfo> item in Hangar.currentDetails)
		{
			if (item.Value.categoryIndex != activeTab)
			{
				continue;
			}
		
			if (item.Value.subCategoryIndex != activeCategs[activeTab] && activeCategs[activeTab] != -1)
			{
				continue;
			}
			
			// Available needs count > 0; Shop needs an opened part below maxCount; Research needs
			// an unopened part that AvailableForResearch allows.
			if ((type == Type.Available) && item.Value.count <= 0)
			{
				continue;
			}
			
			if (type == Type.Shop)
			{
				if (!item.Value.IsOpened || item.Value.maxCount - item.Value.count <= 0)
				{
					continue;
				}
			}
			
			if (type == Type.Research)
			{
				if (item.Value.IsOpened || !item.Value.AvailableForResearch())
				{
					continue;
				}
			}
		
			sortedList.Add(item.Value);
		}
		sortedList.Sort(SortMethod);

		// Example: on the third page (page 2), if the list shrinks to 7 items at 6 per page, there
		// are 2 pages and page becomes 1. An empty list goes to page 0.
		if (PagesCount() < CurrentPage())
		{
			page = Mathf.Max(1, PagesCount()) - 1;
		}
		pagination.Refresh();
		
		coroutine = InstantiateItems();
		Core.Coroutine(coroutine);
	}
	
	IEnumerator InstantiateItems()
	{
		int siblingIndex = 0;
		// Takes indexes from page × itemsPerPage up to, but not including, (page + 1) ×
		// itemsPerPage; page 1 at 6 per page covers 6–11.
		for (int i = page * itemsPerPage; i < sortedList.Count && i < (page + 1) * itemsPerPage; i++)
		{
			if (!items.ContainsKey(sortedList[i].key))
			{
				LabItem item = CWUtils.Instantiate<LabItem>(itemPrefab, grid, true, true, true);
				item.Init(sortedList[i].key, this);
				items.Add(sortedList[i].key, item);
				// Waits only after creating an item, spreading instantiation over frames.
				yield return new WaitForSeconds(0.02f);
			}
			else
			{
				items[sortedList[i].key].Refresh();
			}
			items[sortedList[i].key].transform.SetSiblingIndex(siblingIndex);
			siblingIndex += 1;
		}
	}
	
	int SortMethod(DetailInfo d1, DetailInfo d2)
	{
		// In Shop and Research, affordable parts compare greater and so sort after unaffordable
		// ones. Ties, and the Available mode, fall back to ascending rating.
		if (type == Type.Shop)
		{
			bool canAfford1 = d1.HasMoneyForBuy();
			bool canAfford2 = d2.HasMoneyForBuy();
			if (canAfford1 && !canAfford2)
			{
				return 1;
			}
			else if (!canAfford1 && canAfford2)
			{
				return -1;
			}
		}
		
		if (type == Type.Research)
		{
			bool canAfford1 = d1.HasMoneyForResearch();
			bool canAfford2 = d2.HasMoneyForResearch();
			if (canAfford1 && !canAfford2)
			{
				return 1;
			}
			else if (!canAfford1 && canAfford2)
			{
				return -1;
			}
		}

		return d1.rating.CompareTo(d2.rating);
	}
	
	public void ShowInfo(DetailInfo info)
	{
		infoPanel.Show(info, type);
	}
}
