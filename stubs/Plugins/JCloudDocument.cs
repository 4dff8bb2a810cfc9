// Stand-in for the JCloud iCloud document plugin (JCloudDocument, JCloudDocumentError). There is no iCloud
// here, so every operation finishes at once with a plugin error. The operation class it answers with,
// JCloudDocumentOperation, is the plugin's file kept in src/; this project compiles it (see Plugins.csproj).

public enum JCloudDocumentError
{
    PluginError,
    InvalidArguments,
    DocumentNotFound,
    DownloadTimeout,
    NativeError
}

public static class JCloudDocument
{
    public static JCloudDocumentOperation FileExists(string path)
    {
        return Unavailable();
    }

    public static JCloudDocumentOperation FileCopyCloudToLocal(string path, bool overwrite)
    {
        return Unavailable();
    }

    public static JCloudDocumentOperation FileCopyLocalToCloud(string path, bool overwrite)
    {
        return Unavailable();
    }

    private static JCloudDocumentOperation Unavailable()
    {
        JCloudDocumentOperation operation = new JCloudDocumentOperation();
        operation.finished = true;
        operation.success = false;
        operation.error = JCloudDocumentError.PluginError;
        return operation;
    }
}
