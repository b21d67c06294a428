/*
 * Shows a page label and enables the previous and next buttons for an IPagination component found
 * on the ipagination object; ChangePage moves by an offset, asks the content to switch and then
 * refreshes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pagination : MonoBehaviour {

    public GameObject ipagination;
    public IPagination content;
    public Text page;
    public Button next;
    public Button prev;

	void Start () {
        Refresh();
	}

    public void Refresh()
    {
        // The component is looked up again on every refresh; while none is found, content stays
        // null and ChangePage does nothing.
        content = ipagination.GetComponent<IPagination>();
        if (content != null)
        {
            // Pages are treated as 1-based. Prev is enabled above page 1 and next below the total,
            // so with 3 pages, page 3 disables next.
            int alldPages = Mathf.Max(content.PagesCount(), 1);
            page.text = content.CurrentPage() + " / " + alldPages;
            prev.interactable = content.CurrentPage() > 1;
            next.interactable = content.CurrentPage() < alldPages;
        }
        else
        {
            page.text = "- / -";
            prev.interactable = false;
            next.interactable = false;
        }
    }

    public void ChangePage(int value)
    {
        if (content == null)
            return;

        // Example: page 3 of 3 with value +1 clamps back to 3.
        int newPage = Mathf.Clamp(content.CurrentPage() + value, 0, content.PagesCount());
        content.SetPage(newPage);
        Refresh();
    }
}
