namespace SyleLix
{
    /// <summary>
    /// One entry of a context menu built by MainWindow: the text shown and the Tag its click reads.
    /// </summary>
    public class GridMenu
    {
        public string Menu;
        public int Tag;
    }
}
