namespace Com.Zenvelin.Login.Net.NetMsgModel
{
    // The states of a cloud download request (PPTDownloadFileMsg), by number as the cloud module's
    // Com.Zenvelin.Cloud.RequestMsg enums send them.

    public enum State
    {
        NoExist,
        Exist,
        Downloading,
        Saved,
    }

    public enum RequestType
    {
        IsFileExist,
        RequestFileInfo,
        IsCloudOpened,
        RequestPlay,
        Active,
    }

    public enum DownloadMode
    {
        TCP,
        CLoud,
        ALL
    }
}
