public interface ILoadScreenPresenter
{
    ILoadScreen View { get; }

    void OnButtonClicked();
}
