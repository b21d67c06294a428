/// <summary>
/// Paging contract: read the current page and the page count, and move to a page.
/// </summary>
public interface IPagination {
    int CurrentPage();
    int PagesCount();
    void SetPage(int page);
}
