namespace Com.Zenvelin.Login.Net.NetMsgModel
{
    // The states of a cloud download request (PPTDownloadFileMsg), as the cloud module's
    // Com.Zenvelin.Cloud.RequestMsg enums name them (they travel by name; Json.NET reads the names).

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
