namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON
{
    /// <summary>
    /// The text form of the remote channel's messages.
    /// </summary>
    public interface IRemoteCommunicationSerializer
    {
        string Serialize(RemoteMessage message);

        RemoteMessage Deserialize(string data);
    }
}
