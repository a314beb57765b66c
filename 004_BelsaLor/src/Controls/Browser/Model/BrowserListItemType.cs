/*
 * The three kinds of row a browser list can show.
 */
namespace BelsaLor.Controls.Browser.Model {

    public enum BrowserListItemType {
        UpFolder,
        Directory,
        File
    };
}
