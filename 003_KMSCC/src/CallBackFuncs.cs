/*
 * Declares the callback delegate shapes for file download, file upload, plain requests,
 * notifications and progress. The ref parameters let a handler fill in the reply message, send
 * path, offset and delete flag.
 */
namespace KMSCC
{
    public delegate void CallBackFileDownload(string strRecvReqMsg, ref string strSendMsg, ref string strSendFilePath, ref long lOffset, ref bool bDelete);

    public delegate void CallBackFileUpload(string strRecvReqMsg, string strFilePath, ref string strSendMsg);

    public delegate void CallBackNormal(string strRecvReqMsg, ref string strSendMsg);


    public delegate void CallBackNotify(string strRecvReqMsg);

    public delegate void CallBackProgressStatus(long lTotalSize, long lCurrentSize);


}
