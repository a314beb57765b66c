/*
 * Serializable holder for a notification type string.
 */
namespace BelsaLor.Model
{
    using System;

    [Serializable]
    public class NotiParam
    {
        public string NotiType { get; set; }    
    }
}
