/*
 * Chooses spinner or progress style for IIndicator.IndicatorType.
 */
namespace BelsaLor.Controls.Loading {
    public enum Indicators {
        Spinner,
        Progress,
    }
}
