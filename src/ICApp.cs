namespace CyneLor
{
    /// <summary>
    /// The app presenter as the pages receive it; they cast it to Karma.MVCPresenter.
    /// </summary>
    public interface ICApp
    {
    }
}
