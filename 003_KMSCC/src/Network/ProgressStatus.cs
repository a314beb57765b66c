/*
 * Progress delegate that reports the total size and the bytes handled so far.
 */
namespace KMSCC.Network
{
    public delegate void ProgressStatus(long lTotalSize, long lCurrentSize);

}
