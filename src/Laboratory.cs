/*
 * Loads the laboratory's JSON data and drives the research UI. Init loads the "lab" text asset,
 * its callback then loads "balance", and that callback calls Hangar.Init, so both documents are
 * set before Hangar starts. The static accessors such as labData index into _lab, so they need the
 * first load to have finished. OnAwake stores the instance in self, and the static methods go
 * through it to every LabPanel. While a researching detail is set, OnUpdate checks the timestamp
 * each frame: it fills the progress bar, or clears the detail once its end time has passed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class Laboratory : MonoBehaviour, IAwakeable, IUpdateable
{
	public LabPanel[] panels;
	public GameObject[] subCategories;
	public GameObject researchingDetailPanel;
	public Image researchingDetailIcon;
	public Image researchingDetailProgress;
	
	static JsonData _lab;
	public static Laboratory self;
	private static JsonData _balance = null;

	private DetailInfo researchingDetail;

	public static JsonData balance {
		get { return _balance; }
	}
	
	public static JsonData lab {
		get { return _lab; }
	}
	
	public static JsonData labData {
		get { return lab["data"]; }
	}
	
	public static JsonData labHierarchy {
		get { return lab["lab"]; }
	}

	public static JsonData labCategs {
		get { return lab["cats"]; }
	}

	public static JsonData labPhrases {
		get { return lab["phrases"]; }
	}

	void IAwakeable.OnAwake()
	{
		self = this;
	}

	void IAwakeable.OnStart()
	{
		Init ();
	}

	void IUpdateable.OnUpdate()
	{
		// This runs only while a detail has been set through SetResearchingItem.
		if (researchingDetail)
		{
			int timestamp = CWUtils.GetTimeStamp();
			if (researchingDetail.researchEndTime <= timestamp)
			{
				// When the end time is reached, the detail is refreshed, dropped and its panel
				// hidden, so this branch runs once per research.
				researchingDetail.Refresh(researchingDetail.count, researchingDetail.level, 0, true);
				researchingDetail = null;
				researchingDetailPanel.SetActive(false);
			}
			else
			{
				int time = (int)researchingDetail.data["t"];
				// The fill is the remaining time divided by the total time: with "t" at 100 and 25
				// left, the fill is 0.25, so the bar shrinks toward empty.
				researchingDetailProgress.fillAmount = (researchingDetail.researchEndTime - timestamp)/(float)time;
			}
		}
	}

	public static bool IsActive()
	{
		if (!self) return false;
		return self.gameObject.activeSelf;
	}

	public static void Init()
	{
		BundlesManager.Load<TextAsset>("lab",SetLabData);
	}

	static void SetLabData(TextAsset asset)
	{
		_lab = JsonMapper.ToObject(asset.text);
		BundlesManager.Load<TextAsset>("balance",SetBalance);
	}

	static void SetBalance(TextAsset asset)
	{
		_balance = JsonMapper.ToObject(asset.text);
		Hangar.Init ();
	}
	
	public void UnSetSubCategory(int i)
	{
		foreach (var panel in panels)
		{
			panel.UnSetSubCategory(i);
		}
	}
	
	public void SetSubCategory(int i)
	{
		foreach (var panel in panels)
		{
			panel.SetSubCategory(i);
		}
	}

	public void SetActiveTab(int i)
	{
		foreach (var panel in panels)
		{
			panel.SetActiveTab(i);
		}
		// Only the subcategory object whose index matches the tab stays active.
		for (int k = 0; k < subCategories.Length; k++)
		{
			subCategories[k].SetActive(k == i);
		}
	}

	public static void ClearDetails()
	{
		// The static methods that use self.panels need OnAwake to have run first.
		foreach (var panel in self.panels)
		{
			panel.Clear();
		}
	}

	public static void RefreshDetails()
	{
		foreach (var panel in self.panels)
		{
			panel.Refresh(false);
		}
	}

	public static void SetResearchingItem(DetailInfo info)
	{
		self.researchingDetail = info;
		if (info && self.researchingDetailPanel)
		{
			self.researchingDetailPanel.SetActive(true);
			// The panel is shown right away, and the icon arrives later through the callback under
			// the name "ic_" plus the detail name.
			BundlesManager.Load<Sprite>("ic_"+info.detailName, SetResearchingDetailIcon);
		}
	}

	private static void SetResearchingDetailIcon(Sprite sprite)
	{
		if (self.researchingDetailIcon)
		{
			self.researchingDetailIcon.sprite = sprite;
		}
	}

	public void FinishCurrentResearch()
	{
		if (self.researchingDetail)
		{
			self.researchingDetail.FinishResearch();
		}
	}

	public static bool IsResearchInProgress()
	{
		// This is true only when a detail is set, marked researched, and its end time is still in
		// the future.
		return self.researchingDetail
			&& self.researchingDetail.researched
			&& self.researchingDetail.researchEndTime > CWUtils.GetTimeStamp();
	}

	public static void OnFlagChanged()
	{
		if (!self) return;
		foreach(var panel in self.panels)
		{
			panel.OnFlagChanged();
		}
	}

	public static string GetLabItemKey(string detailName)
	{
		// The value "0" means no item.
		if (detailName == "0") return null;

		if (labData.ContainsKey(detailName)) return detailName;

		// If there is no exact key, the part before the first dash is tried: "gun-2" gives "gun"
		// when "gun" is a key of labData.
		var split = detailName.Split('-');
		if (split.Length > 1 && labData.ContainsKey(split[0])) return split[0];

		return null;
	}

	/// <summary>
	/// This gathers all descendants depth first, with each child followed by its own subtree. The
	/// hierarchy must have no cycles for the recursion to end.
	/// </summary>
	public static List<string> GetChildrenOfDetail(string key)
	{
		List<string> children = new List<string>();
		if (labHierarchy.ContainsKey(key) && labHierarchy[key].Count > 0)
		{
			for (int i=0; i<labHierarchy[key].Count; i++)
			{
				children.Add((string)labHierarchy[key][i]);
				children.AddRange(GetChildrenOfDetail((string)labHierarchy[key][i]));
			}
		}
		return children;
	}
}
