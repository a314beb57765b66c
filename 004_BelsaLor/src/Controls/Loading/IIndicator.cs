/*
 * Contract for a loading indicator with progress, message and cancel.
 */
namespace BelsaLor.Controls.Loading
{
    public interface IIndicator
    {
        event CancelDelegate Cancel;
        Indicators IndicatorType { get; set; }

        void SetProgress(int value);
        void SetMessage(string msg);
        void DoCancel();
    }
}
