namespace Lornetec.CompareMessaging.FileAccessUtils
{
    /// <summary>
    /// Where comparison files are kept: in the S3 diff bucket or in a directory on the local disk.
    /// </summary>
    public enum StorageType
    {
        Local,
        S3
    }
}
