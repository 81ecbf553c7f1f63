using Steamworks;

namespace GalriTro.Network;
/// <summary>
/// Pairs a Steam ID with whether the link to that peer is established; both properties stay
/// settable after construction.
/// </summary>
internal class Connection
{
    /// <summary>
    /// Creates a connection entry
    /// </summary>
    /// <param name="ConnectionID">Steam ID</param>
    /// <param name="Connected">Whether the connection is established</param>
    public Connection(CSteamID ConnectionID, bool Connected)
    {
        this.ConnectionID = ConnectionID;
        this.Connected = Connected;
    }
    public CSteamID ConnectionID { get; set; }
    public bool Connected { get; set; }
}
