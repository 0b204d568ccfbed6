namespace CyneLor.Presenters
{
    /// <summary>
    /// An entry of the product page's category list.
    /// </summary>
    public interface IOpTypeListItemData
    {
        string getDescription();
    }
}
