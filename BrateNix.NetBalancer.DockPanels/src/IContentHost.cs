/// <summary>
/// Host operations that show, hide, activate or close a given activatable item.
/// </summary>
internal interface IContentHost
{
    void ShowContent(IActivatable content);

    void HideContent(IActivatable content);

    void ActivateContent(IActivatable content);

    void CloseContent(IActivatable content);
}
