/*
 * Holds an application record's id, key, name, version, checksum and update URL, all set by the
 * constructor.
 */
namespace RensaRix.Models;

public class AppModel
{
    public string id;
    public string key;
    public string name;
    public string version;
    public string checksum;
    public string updateUrl;
    public AppModel(string id, string key, string name, string version, string checksum, string updateUrl)
    {
        this.id = id;
        this.key = key;
        this.name = name;
        this.version = version;
        this.checksum = checksum;
        this.updateUrl = updateUrl;
    }

    /// <summary>
    /// Nested inside AppModel, so outside code refers to it as AppModel.AppVersionResponse.
    /// </summary>
    public class AppVersionResponse
    {
        public AppModel app;
    }
}
