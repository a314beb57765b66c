/*
 * A combo-box entry pairing display text with a range value and a checked state.
 */
namespace BelsaLor.Controls.Search.Model
{
    public class SearchConditionComboItem
    {
        public string Text { get; set; }
        public string Range { get; set; }
        public bool Checked { get; set; }
    }
}
